/*
 * Wraps an IPriceRowAdditional as a top-level price row whose base total comes from a fixed price,
 * a percentage of a scope of other rows, or a Python script. TotalImpl multiplies that base by the
 * stored UserModifier. Writing a total solves for a new modifier, so a user edit is kept as a
 * ratio to the base rather than replacing it. The row provider supplies the scope rows, the script
 * inputs and the choice between showing or rethrowing script errors. Only the header, total and
 * comment are editable, and the row reports no profit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.Pricing.Database;
using Common.Utils;
using NormeRa.Pricing.Helpers;

namespace NormeRa.Pricing.ViewModels
{
    public class PriceRowAdditionalViewModel : PriceRowViewModel
    {
        private bool? _isAdjustable;

        /// <summary>
        /// Passes no parent to the base, so this constructor always makes a row without a parent.
        /// Both adjustable flags start false, and the IsAdjustable setter raises PropertyChanged
        /// for that first assignment.
        /// </summary>
        public PriceRowAdditionalViewModel(IPriceRowAdditional additionalRow, IRowProvider rowProvider)
            : base(additionalRow, null, rowProvider)
        {
            if (additionalRow == null) throw new ArgumentNullException(nameof(additionalRow), $"{nameof(additionalRow)} is null.");

            IsAdjustable = false;
            IsAllAdjustable = false;
        }

        // Additional row cannot be used as an adjusted row.
        public override bool? IsAdjustable
        {
            get => _isAdjustable;
            set
            {
                _isAdjustable = value;
                OnPropertyChanged(nameof(IsAdjustable));
            }
        }

        /// <summary>
        /// Plain auto-property: unlike IsAdjustable, changing it raises no notification.
        /// </summary>
        public override bool? IsAllAdjustable { get; set; }

        public override string Header
        {
            get => PriceRowAdditional.Header;
            set => PriceRowAdditional.Header = value;
        }

        /// <summary>
        /// Unlike Header, setting the comment calls Refresh after writing it to the data row.
        /// </summary>
        public override string Comment
        {
            get => PriceRowAdditional.Comment;
            set
            {
                PriceRowAdditional.Comment = value;
                Refresh();
            }
        }

        public IPriceRowAdditional PriceRowAdditional => (IPriceRowAdditional)Data;

        /// <summary>
        /// Only Header, Total and Comment are editable, matched by exact property name.
        /// </summary>
        public override bool IsEditable(string propertyName) =>
            new[]
            {
                nameof(Header),
                nameof(Total),
                nameof(Comment)
            }
            .Contains(propertyName);

        /// <summary>
        /// Treats Total as VAT-inclusive and extracts the VAT part: with Vat 24 and Total 124, the
        /// result is 124 × 0.24 / 1.24 = 24.
        /// </summary>
        public override double? VatAmount
        {
            get
            {
                double vatPercent = PriceRowAdditional.Vat;
                vatPercent /= 100.0;
                return Total * vatPercent / (1 + vatPercent);
            }
        }

        /// <summary>
        /// Additional rows report no profit figures.
        /// </summary>
        public override double? ProfitMoney => null;

        public override double? ProfitPercentage => null;

        /// <summary>
        /// Base total times UserModifier. Both the getter and the setter replace a base near zero
        /// with 0.00001, so the division cannot fail and a set value still reads back. For example,
        /// setting 5 gives a modifier of 500000, and 0.00001 × 500000 = 5. With a base of 200,
        /// setting 250 stores 1.25.
        /// </summary>
        internal override double? TotalImpl
        {
            get
            {
                double total = TotalWithoutUserModifier();
                if (total.AlmostEquals(0, 0.00001))
                    total = 0.00001;
                return total * PriceRowAdditional.UserModifier;
            }
            set
            {
                // A null total leaves the modifier unchanged.
                if (value == null)
                    return;

                double total = TotalWithoutUserModifier();
                if (total.AlmostEquals(0, 0.00001))
                    total = 0.00001;
                PriceRowAdditional.UserModifier = value.Value / total;
                Refresh();
            }
        }

        internal override void SetTotalWithoutAffectingOtherRows(double? value) => Total = value;

        /// <summary>
        /// A group scope is used only in Percentage mode with a non-blank GroupScope. Every other
        /// case uses the provider's full scope.
        /// </summary>
        internal IEnumerable<PriceRowViewModel> ResolveScope()
        {
            if (string.IsNullOrWhiteSpace(PriceRowAdditional.GroupScope))
                return RowProvider.GetScopeRows();
            else if (PriceRowAdditional.CalcMode == AdditionalRowCalcMode.Percentage)
                return RowProvider.GetScopeRows(groupScope: PriceRowAdditional.GroupScope);
            else
                return RowProvider.GetScopeRows();
        }

        private double TotalWithoutUserModifier()
        {
            switch (PriceRowAdditional.CalcMode)
            {
                // An archived row is frozen: it keeps the total it was archived with.
                case AdditionalRowCalcMode.Nothing:
                case AdditionalRowCalcMode.Absolute:
                    return PriceRowAdditional.FixedPrice;

                case AdditionalRowCalcMode.Percentage:
                    return CalculatePercentagePriceWithoutUserModifier();

                // Runs the script with the variables from CompilePythonVariables and expects a
                // double back.
                case AdditionalRowCalcMode.Python:
                    try
                    {
                        return PythonRunner.RunScript<double>(PriceRowAdditional.PythonScript, CompilePythonVariables(RowProvider));
                    }
                    catch (Exception ex)
                    {
                        // If the provider does not ask for exceptions, the error is shown in a
                        // dialog and the base becomes 0, which TotalImpl then turns into 0.00001.
                        if (!RowProvider.ThrowExceptions)
                        {
                            Services.Get<IMessage>().ShowDialog(ex);
                            return 0;
                        }
                        throw;
                    }

                default:
                    throw new InvalidOperationException("Unknown calculation mode");
            }
        }

        /// <summary>
        /// Builds the named inputs a script can read. The scalar totals and the active unit list
        /// are fetched when the dictionary is built. The group entries wrap lookups into the
        /// provider by group name. Being static, it can be built for any row provider.
        /// </summary>
        public static Dictionary<string, object> CompilePythonVariables(IRowProvider rowProvider) =>
            new Dictionary<string, object>
            {
                {"fusionTotal", rowProvider.GetPythonTotal(AdditionalRowCalcBase.FusionPrice)},
                {"factoryTotal", rowProvider.GetPythonTotal(AdditionalRowCalcBase.FactoryPrice)},
                {"sellerTotal", rowProvider.GetPythonTotal(AdditionalRowCalcBase.SellerPrice)},
                {"customerTotal", rowProvider.GetPythonTotal(AdditionalRowCalcBase.CustomerPrice)},
                {"cargoUnitsTotal", rowProvider.GetPythonCargoUnitsTotal()},
                {"installUnitsTotal", rowProvider.GetPythonInstallUnitsTotal()},
                {"manufacturingUnitsTotal", rowProvider.GetPythonManufacturingUnitsTotal()},
                {"postalCode", rowProvider.GetCustomerPostalCode()},
                {"databaseFactory", rowProvider.GetPythonDatabaseFactory()},
                {"allActiveUnits", rowProvider.GetAllActiveUnits().ToList()},

                {"groupFusionTotals",           new PythonVariableGroup(name => rowProvider.GetPythonGroupTotal(name, AdditionalRowCalcBase.FusionPrice))},
                {"groupFactoryTotals",          new PythonVariableGroup(name => rowProvider.GetPythonGroupTotal(name, AdditionalRowCalcBase.FactoryPrice))},
                {"groupSellerTotals",           new PythonVariableGroup(name => rowProvider.GetPythonGroupTotal(name, AdditionalRowCalcBase.SellerPrice))},
                {"groupCustomerTotals",         new PythonVariableGroup(name => rowProvider.GetPythonGroupTotal(name, AdditionalRowCalcBase.CustomerPrice))},
                {"groupCargoUnitTotals",        new PythonVariableGroup(name => rowProvider.GetPythonGroupCargoUnitsTotal(name))},
                {"groupInstallUnitTotals",      new PythonVariableGroup(name => rowProvider.GetPythonGroupInstallUnitsTotal(name))},
                {"groupManufacturingUnitTotals",new PythonVariableGroup(name => rowProvider.GetPythonGroupManufacturingUnitsTotal(name))}
            };

        /// <summary>
        /// Sums the chosen price base over the resolved scope, counting null totals as 0, then
        /// applies the percentage: a factory total of 1000 at 5 percent gives 50.
        /// </summary>
        private double CalculatePercentagePriceWithoutUserModifier()
        {
            double calcBaseTotal;
            switch (PriceRowAdditional.CalcBase)
            {
                case AdditionalRowCalcBase.CustomerPrice:
                    // The customer price base uses each scope row's TotalImpl, which includes that
                    // row's own user modifier where it has one.
                    calcBaseTotal = ResolveScope().Sum(o => o.TotalImpl.GetValueOrDefault());
                    break;
                case AdditionalRowCalcBase.FusionPrice:
                    calcBaseTotal = ResolveScope().Sum(o => o.FusionTotal.GetValueOrDefault());
                    break;
                case AdditionalRowCalcBase.FactoryPrice:
                    calcBaseTotal = ResolveScope().Sum(o => o.FactoryTotal3.GetValueOrDefault());
                    break;
                case AdditionalRowCalcBase.SellerPrice:
                    calcBaseTotal = ResolveScope().Sum(o => o.SellerTotal.GetValueOrDefault());
                    break;
                default:
                    throw new InvalidOperationException("Unknown calculation base: " + PriceRowAdditional.CalcBase);
            }

            return calcBaseTotal * (PriceRowAdditional.Percentage / 100.0);
        }
    }
}
