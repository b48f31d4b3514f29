/*
 * Wraps one order Unit as a report row, exposing its index, dimensions, handedness, code and
 * prices as flat bindable properties. Most values are read live from the unit, while Qty,
 * CalculatedQty and Description are copied once in the constructor and may be overwritten later.
 * Customer price totals add up every unit in GroupedUnits, so one row can stand for several merged
 * units, and the per-piece values divide those totals by the summed calculated quantity. Prices
 * stay null until HasPrice is set, and VAT is stripped when the row is built to show prices
 * without VAT.
 */
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace NormeRa.Reporting
{
    public class OrderRowProxy
    {
        private readonly Unit _unit;
        private readonly bool _showPriceWithoutVat;
        private readonly double _vat;

        public string UnitDisplayFormat { get; }

        public OrderRowProxy(Unit unit, string unitDisplayFormat, bool showPriceWithoutVat)
        {
            // Nearly every property reads _unit without a check, so a null unit is rejected here.
            _unit = unit ?? throw new ArgumentNullException(nameof(unit));

            Qty = unit.Qty;
            CalculatedQty = unit.CalculatedQty;
            UnitDisplayFormat = unitDisplayFormat;
            // The group starts with only this row's own unit; callers may replace it so that
            // totals cover merged units.
            GroupedUnits = new Collection<Unit> { _unit };
            Description = unit.FilteredDescription;
            Colors = new List<string>();
            _showPriceWithoutVat = showPriceWithoutVat;
            // Without a transaction the rate is 0, and RemoveVat then returns prices unchanged.
            _vat = unit.Transaction?.Vat ?? 0;
        }

        public Collection<Unit> GroupedUnits { get; set; }

        #region Datasource fields
        /// <summary>
        /// Gate for every price property: while false, each of them returns null instead of a
        /// number.
        /// </summary>
        public bool HasPrice { get; set; }
        public int IndentPt { get; set; }
        public string Prefix { get; set; }

        /// <summary>
        /// Adds a fixed 2pt to the configured indent, so IndentPt 4 yields "6pt".
        /// </summary>
        public string Indent => (IndentPt + 2) + "pt";

        public string Index => _unit.Index;

        public bool IsGraphicItem => _unit.IsGraphicItem;

        public string UnitDisplay
        {
            get { return _unit?.ToReportDisplayString(UnitDisplayFormat); }
        }

        public string Description { get; set; }

        public Unit GetUnit()
        {
            return _unit;
        }

        public string Handedness
        {
            get
            {
                if (_unit?.Handedness == null)
                {
                    return null;
                }

                // The comparison ignores case, so "l" and "L" both give "v". Any other value,
                // including an empty string, passes through as stored.
                if (_unit.Handedness.ToUpper() == "L") return "v";
                if (_unit.Handedness.ToUpper() == "R") return "o";
                return _unit.Handedness;
            }
        }

        /// <summary>
        /// Puts one color on each line; an empty list gives an empty string.
        /// </summary>
        public string Color => string.Join(Environment.NewLine, Colors);

        public List<string> Colors { get; private set; }

        /// <summary>
        /// F0 rounds each axis to a whole number, so 600.4, 720 and 560.6 print as "600 x 720 x
        /// 561".
        /// </summary>
        public string Dimensions => $"{_unit.Dimensions.X:F0} x {_unit.Dimensions.Y:F0} x {_unit.Dimensions.Z:F0}";

        public double Dimension_X => _unit.Dimensions.X;
        public double Dimension_Y => _unit.Dimensions.Y;
        public double Dimension_Z => _unit.Dimensions.Z;

        public double? SquareMeters { get; set; }

        public string DimensionsX_Z { get; set; }

        public bool IsStandardDimensions => _unit.Dimensions.IsFixed;

        public int Qty { get; set; }
        public int CalculatedQty { get; set; }

        #region FusionPrice
        public double? FusionPriceWithoutChildrenPerPiece
        {
            get
            {
                if (!HasPrice)
                {
                    return null;
                }
                var retail = _unit.Price.RetailEur;
                
                if (_showPriceWithoutVat)
                {
                    retail = RemoveVat(retail);
                }

                return retail;
            }
        }

        public double? FusionPriceWithChildrenPerPiece
        {
            get
            {
                if (!HasPrice)
                {
                    return null;
                }

                // This price includes the unit's subunits and is per piece. It comes from the unit
                // itself and is taken before the optional VAT removal.
                var retail = _unit.GetFusionUnitPriceWithSibunitsPerPiece();

                if (_showPriceWithoutVat)
                {
                    retail = RemoveVat(retail);
                }

                return retail;
            }
        }
        #endregion

        #region CustomerPrice
        public double? CustomerPriceWithSubunitsPerPiece
        {
            get
            {
                if (!HasPrice)
                {
                    return null;
                }

                // Quantities of all grouped units are summed so that the divisor spans the same
                // group as the total.
                var calculatedQty = GroupedUnits.Sum(o => o.CalculatedQty);
                // A zero sum becomes 1, so the division cannot produce infinity or NaN, and the
                // total is returned as the per-piece price.
                calculatedQty = calculatedQty == 0 ? 1 : calculatedQty;
                // The total already has VAT removed when that is requested, so it is not removed a
                // second time. For example, 100 over a quantity of 3 gives 33.33.
                return Math.Round((CustomerPriceWithSubunitsTotal ?? 0) / calculatedQty, 2, MidpointRounding.ToEven);
            }
        }

        public double? CustomerPriceWithoutSubunitsPerPiece
        {
            get
            {
                if (!HasPrice)
                {
                    return null;
                }

                var calculatedQty = GroupedUnits.Sum(o => o.CalculatedQty);
                calculatedQty = calculatedQty == 0 ? 1 : calculatedQty;
                return Math.Round((CustomerPriceWithoutSubunitsTotal ?? 0) / calculatedQty, 2, MidpointRounding.ToEven);
            }
        }

        public double? CustomerPriceWithSubunitsTotal
        {
            get
            {
                if (!HasPrice)
                {
                    return null;
                }

                var priceWithSubunitsTotal = GroupedUnits.Sum(o => o.GetCustomerUnitPriceWithSubunitsTotal());
                if (_showPriceWithoutVat && priceWithSubunitsTotal != null)
                {
                    priceWithSubunitsTotal = RemoveVat((double)priceWithSubunitsTotal);
                }

                return priceWithSubunitsTotal;
            }
        }

        public double? CustomerPriceWithoutSubunitsTotal
        {
            get
            {
                if (!HasPrice)
                {
                    return null;
                }

                var priceWithoutSubunitsTotal = GroupedUnits.Sum(o => o.GetCustomerUnitPriceWithoutSubunits());

                if (_showPriceWithoutVat && priceWithoutSubunitsTotal != null)
                {
                    priceWithoutSubunitsTotal = RemoveVat((double)priceWithoutSubunitsTotal);
                }

                return priceWithoutSubunitsTotal;
            }
        }

        #endregion

        #endregion Datasource fields

        public bool PassesFilter(Regex regex)
        {
            return regex.IsMatch(_unit.Description);
        }

        #region Datasource fields on structure listings
        public int StructureNumber => _unit.StructureNumber;

        public string StructureName { get; set; }

        public int FusionCatalogId => _unit.Catalogue.Id;
        #endregion
        public string Code => _unit.OrderCode;

        #region private methods

        /// <summary>
        /// Treats the price as VAT-inclusive and divides out the rate given in percent. With _vat
        /// 24, a price of 124 becomes 100.
        /// </summary>
        private double RemoveVat(double price)
        {
            return price / (1 + (_vat / 100));
        }

        #endregion
    }
}
