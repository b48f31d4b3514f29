/*
 * Turns one unit from a UnitWrapper into a row for the supplier report. Values that need
 * computing, such as quantity, per-unit price, display string, transaction label and colours, are
 * fixed in the constructor. Name, codes, dimensions and similar fields are read through to the
 * wrapped unit on every access.
 */
using System;
using System.Linq;
using ZALRIRO.Common.Utils.Extensions;
using Environment = System.Environment;
using Math = System.Math;
using MidpointRounding = System.MidpointRounding;
using NormeRa.PelviVan.NormeRaService;

namespace NormeRa.Reporting.ReportBasedSupplier
{
    public class ReportBasedSupplierReportUnitRow
    {
        private readonly UnitWrapper _unitWrapper;

        public ReportBasedSupplierReportUnitRow(UnitWrapper unitWrapper, string unitDisplayFormat)
        {
            _unitWrapper = unitWrapper;
            TotalQty = _unitWrapper.Unit.CalculatedQty;
            var unitQty = TotalQty;
            // With a quantity of 0 the division below would fail, so the price is then divided by
            // 1 and kept as it is.
            if (unitQty == 0)
                unitQty = 1;
            // A missing price counts as 0 through GetValueOrDefault.
            var customerPrice = unitWrapper.Unit.GetCustomerUnitPriceWithoutSubunits().GetValueOrDefault();

            // Rounds to two places with banker's rounding: a price of 12.50 over quantity 4 gives
            // 3.125, which is stored as 3.12.
            CustomerPrice = Math.Round(customerPrice / unitQty, 2, MidpointRounding.ToEven);
            UnitDisplay = unitWrapper.Unit.ToReportDisplayString(unitDisplayFormat);     
            // Formats as the unit's transaction number, a slash, then its name. This text is also
            // part of the grouping key, so rows from different transactions never merge.
            Transaction = "{0} / {1}".FormatEx(_unitWrapper.Unit.Transaction.TransactionNumber, _unitWrapper.Unit.Transaction.Name);
            TotalQty = _unitWrapper.Unit.CalculatedQty;
     
            // Blank colour names are dropped and repeats removed, one per line, so the same colour
            // on several items is listed once. A unit without a DLTType has none.
            var colors = (_unitWrapper.Unit.DLTType?.Colors.Select(o => o.Name) ?? Enumerable.Empty<string>()).Where(o => !string.IsNullOrWhiteSpace(o)).Distinct();
            Color = string.Join(Environment.NewLine, colors);
        }

       
        public string UnitDisplay
        {
            get; set;
        }
        public string Name
        {
            get { return _unitWrapper.Unit.Name; }
        }
        public string OrderCode
        {
            get { return _unitWrapper.Unit.OrderCode; }
        }
        public string Description
        {
            get { return _unitWrapper.Unit.Description; }
        }
        public string Dimensions
        {
            get { return _unitWrapper.Unit.Dimensions.ToString(); }
        }
        public string Index
        {
            get { return _unitWrapper.Unit.Index; }
        }
        public bool IsGraphicItem
        {
            get { return _unitWrapper.Unit.IsGraphicItem; }
        }
        public string Handedness
        {
            get { return _unitWrapper.Unit.Handedness; }
        }
        /// <summary>
        /// Settable so that GroupUnitRows can store a group's summed quantity on the row it keeps.
        /// </summary>
        public int TotalQty { get; set; }
        public string Color { get; set; }
        public double CustomerPrice { get; set; }
        public int Level { get; set; }
        public string Transaction { get; set; }
    }
}
