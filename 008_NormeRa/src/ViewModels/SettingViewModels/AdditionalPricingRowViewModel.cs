/*
 * Keeps an editable copy of an AdditionalPricingRow entity. The constructor copies the entity's
 * fields into notifying properties. Edits stay in this view model until Commit writes them back,
 * and Commit creates the entity through the context if there is none. Delete removes the entity.
 * CalculationMode controls the displayed unit symbol and the Python flag. SetPriceUnitCommand
 * turns a unit symbol from the view back into a mode. EditPythonScriptCommand opens a script
 * editor that is given fixed sample variables, so a script can be tried without real order data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using Common.UI.ViewModels;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.Pricing.Database;
using NormeRa.ViewModels.SettingViewModels.Auxiliary;

namespace NormeRa.ViewModels.SettingViewModels
{
    /// <summary>
    ///     Class providing jobs for AdditionalPricingRow page.
    /// </summary>
    public class AdditionalPricingRowViewModel : ViewModelBase
    {
        #region consts

        /// <summary>
        ///     Dictionary defining price units.
        /// </summary>
        static readonly Dictionary<AdditionalRowCalcMode, string> CalculationModeUnits = new Dictionary<AdditionalRowCalcMode, string>
        {
            { AdditionalRowCalcMode.Fixed, "€" },
            { AdditionalRowCalcMode.Percent, "%" },
            { AdditionalRowCalcMode.Python, "Fx" },
        };

        #endregion

        #region globals

        /// <summary>
        /// Backing field for Data. It stays null for rows built with the parameterless constructor
        /// until Commit creates an entity.
        /// </summary>
        AdditionalPricingRow _additionalPricingRow;
        private string _name = string.Empty;
        private double _defaultPrice;
        private bool _isEnabled = true;
        private ICommand _setPriceUnitCommand;
        private double? _vatPercent;
        private AdditionalRowCalcMode _calculationMode;
        private AdditionalRowCalcBase _percentCalculationBaseHelper;
        private ICommand _editPythonScriptCommand;
        private string _pythonScript = string.Empty;
        private string _groupScope;

        #endregion

        #region constructors

        /// <inheritdoc />
        public AdditionalPricingRowViewModel()
        {
            // A new row starts with this percent base and in Fixed mode. Setting Fixed does not
            // touch PythonScript, so the script stays empty.
            PercentCalculationBaseHelper = AdditionalRowCalcBase.FusionTotalPlusFactoryPlusSeller;
            CalculationMode = AdditionalRowCalcMode.Fixed;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="AdditionalPricingRowViewModel" /> class.
        /// </summary>
        /// <param name="additionalPricingRow">Additional pricing data row.</param>
        public AdditionalPricingRowViewModel(AdditionalPricingRow additionalPricingRow)
        {
            // Data must be set first because every following line reads from it. A null argument
            // throws a NullReferenceException at the next line.
            Data = additionalPricingRow;

            Name = Data.Name;
            DefaultPrice = Data.DefaultPrice;
            CalculationMode = Data.CalculationMode;
            PercentCalculationBaseHelper = Data.PercentCalculationBaseHelper;
            VatPercent = Data.VatPercent;
            IsEnabled = Data.IsEnabled;
            // This must come after the CalculationMode assignment. When the stored mode is Python,
            // that setter resets PythonScript to "0", and this line then restores the saved
            // script.
            PythonScript = Data.PythonScript;
            GroupScope = Data.GroupScope;
        }

        #endregion

        #region properties

        /// <summary>
        ///     Calculationg python script.
        /// </summary>
        public string PythonScript
        {
            get => _pythonScript;
            set
            {
                _pythonScript = value;
                // Only this property is notified. Unlike CalculationMode, setting the script
                // raises nothing else.
                OnPropertyChanged(nameof(PythonScript));
            }
        }

        /// <summary>
        ///     True if this row is visible and should be calculated.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        ///     Name of <see cref="AdditionalPricingRow" />.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        ///     Default value of <see cref="AdditionalPricingRow" />.
        /// </summary>
        public double DefaultPrice
        {
            get => _defaultPrice;
            set
            {
                _defaultPrice = value;
                OnPropertyChanged(nameof(DefaultPrice));
            }
        }
        
        /// <summary>
        ///     Vat in percent for <see cref="AdditionalPricingRow" />.
        /// </summary>
        public double? VatPercent
        {
            get => _vatPercent;
            set
            {
                _vatPercent = value;
                OnPropertyChanged(nameof(VatPercent));
            }
        }

        /// <summary>
        ///     Provides access to the data source <see cref="AdditionalPricingRow" />.
        /// </summary>
        public AdditionalPricingRow Data
        {
            get => _additionalPricingRow;
            private set
            {
                _additionalPricingRow = value;
                OnPropertyChanged(nameof(Data));
            }
        }

        /// <summary>
        ///     <see cref="AdditionalRowCalcMode" />.
        /// </summary>
        public AdditionalRowCalcMode CalculationMode
        {
            get => _calculationMode;
            set
            {
                // Setting the same value again still raises all notifications and still runs the
                // Python reset below.
                _calculationMode = value;
                OnPropertyChanged(nameof(CalculationMode));
                // PriceUnit and IsInPythonMode are computed from the mode and have no setters, so
                // they are notified here to refresh their bindings.
                OnPropertyChanged(nameof(PriceUnit));
                OnPropertyChanged(nameof(IsInPythonMode));

                // Any assignment of Python replaces the current script with "0", even if the mode
                // was already Python. For example, a script "fusionTotal * 0.1" becomes "0" when
                // Python is set again.
                if (value == AdditionalRowCalcMode.Python)
                    PythonScript = "0";
            }
        }

        /// <summary>
        ///     True if <see cref="CalculationMode" /> is <see cref="AdditionalRowCalcMode.Python" />.
        /// </summary>
        public bool IsInPythonMode => CalculationMode == AdditionalRowCalcMode.Python;

        /// <summary>
        ///     Localized <see cref="PercentCalculationBaseHelper" />.
        /// </summary>
        public string PercentCalculationBaseDisplay => PricingEnums.Localize(PercentCalculationBaseHelper);

        /// <summary>
        ///     Determines Percentual calculation base.
        /// </summary>
        public AdditionalRowCalcBase PercentCalculationBaseHelper
        {
            get => _percentCalculationBaseHelper;
            set
            {
                // PercentCalculationBaseDisplay is derived from this value through
                // PricingEnums.Localize, so it is notified together with it.
                _percentCalculationBaseHelper = value;
                OnPropertyChanged(nameof(PercentCalculationBaseHelper));
                OnPropertyChanged(nameof(PercentCalculationBaseDisplay));
            }
        }

        /// <summary>
        ///     Price unit.
        /// </summary>
        public string PriceUnit => CalculationModeUnits[CalculationMode];

        /// <summary>
        ///     Group scope
        /// </summary>
        public string GroupScope
        {
            get => _groupScope;
            set
            {
                _groupScope = value;
                OnPropertyChanged(nameof(GroupScope));
            }
        }

        #endregion

        #region methods

        /// <summary>
        ///     Commits changes to <see cref="Data" />.
        /// </summary>
        /// <param name="context"><see cref="ISalesDataContext" />.</param>
        public void Commit(ISalesDataContext context)
        {
            // A row that was never saved has no entity yet. One is created through the context,
            // and later commits reuse it.
            if (Data == null)
            {
                Data = context.CreateObject<AdditionalPricingRow>();
            }

            Data.Name = Name;
            Data.DefaultPrice = DefaultPrice;
            Data.CalculationMode = CalculationMode;
            Data.PercentCalculationBaseHelper = PercentCalculationBaseHelper;
            Data.VatPercent = VatPercent;
            Data.IsEnabled = IsEnabled;
            // Every commit from this view model writes IsLocked as false, whatever the entity held
            // before.
            Data.IsLocked = false;
            Data.GroupScope = GroupScope;
            // The script is kept only in Python mode. A script typed in and then left behind by
            // switching to Fixed or Percent is stored as null.
            Data.PythonScript = CalculationMode == AdditionalRowCalcMode.Python ? PythonScript : null;
        }

        /// <summary>
        ///     Deletes <see cref="Data" />.
        /// </summary>
        /// <param name="context"><see cref="ISalesDataContext" />.</param>
        public void Delete(ISalesDataContext context)
        {
            // A row that was never committed has nothing to delete, so the context is not touched.
            if (Data == null)
            {
                return;
            }

            // The entity's PriceRowAdditional collection is emptied before DeleteObject is called
            // on the entity.
            Data.PriceRowAdditional.Clear();
            context.DeleteObject(Data);
        }

        #endregion

        #region commands

        #region setPriceUnit

        /// <summary>
        ///     Command for setting price unit.
        /// </summary>
        public ICommand SetPriceUnitCommand => _setPriceUnitCommand ??
                                               (_setPriceUnitCommand = new RelayCommand(SetPriceUnitCommandExecuted,
                                                   SetPriceUnitCommandCanExecute));

        /// <summary>
        ///     Executed event for <see cref="SetPriceUnitCommand" />.
        /// </summary>
        /// <param name="param">parameter</param>
        void SetPriceUnitCommandExecuted(object param)
        {
            // A parameter that is not a string, including null, is ignored.
            if (!(param is string newUnit))
            {
                return;
            }

            // An unknown symbol leaves the mode unchanged. Single needs each symbol in
            // CalculationModeUnits to map to exactly one mode; a duplicate symbol would make it
            // throw. For example, "%" selects Percent.
            if (CalculationModeUnits.Values.Contains(newUnit))
            {
                var mode = CalculationModeUnits.Single(o => o.Value == newUnit);
                CalculationMode = mode.Key;
            }
        }

        /// <summary>
        ///     CanExecute event for <see cref="SetPriceUnitCommand" />.
        /// </summary>
        /// <param name="param">parameter</param>
        /// <returns>code that value is applicable for this action</returns>
        bool SetPriceUnitCommandCanExecute(object param)
        {
            if (!(param is string newUnit))
            {
                return false;
            }

            // The button for the current unit is disabled. In Fixed mode "€" cannot execute but
            // "%" and "Fx" can. A string that is not a known symbol also returns true; the execute
            // handler then ignores it.
            return newUnit != PriceUnit;
        }

        #endregion

        #region editPythonScriptCommand

        /// <summary>
        ///     Command for editing the python script.
        /// </summary>
        public ICommand EditPythonScriptCommand => _editPythonScriptCommand ??
                                                   (_editPythonScriptCommand =
                                                       new RelayCommand(EditPythonScriptCommandExecuted,
                                                           EditPythonScriptCommandCanExecute));

        /// <summary>
        ///     Currency of the invoicing
        /// </summary>
        public string Currency => Services.Get<IPublicSettings>().Currency;

        /// <summary>
        ///     Executed event for <see cref="EditPythonScriptCommand" />.
        /// </summary>
        /// <param name="param">parameter</param>
        void EditPythonScriptCommandExecuted(object param)
        {
            // The editor always receives a non-null script, with "0" as the minimum.
            if (PythonScript == null)
                PythonScript = "0";

            // The lambda is passed to the editor rather than a finished dictionary, so a new set
            // of sample variables is built each time it is called. The sample values are
            // constants: totals of 1000, 2000 and 3000 and unit totals of 50, 40 and 60. The group
            // lambdas ignore their argument, so every group name maps to the same number, for
            // example 100 for fusion totals.
            var vm = new ScriptEditorViewModel(PythonScript, () =>
            {
                var dictionary = new Dictionary<string, object>
                {
                    {"fusionTotal", 1000},
                    {"factoryTotal", 2000},
                    {"sellerTotal", 3000},
                    {"cargoUnitsTotal", 50},
                    {"installUnitsTotal", 40},
                    {"manufacturingUnitsTotal", 60},
                    {"postalCode", "33720"},
                    {"groupFusionTotals", new Pricing.Helpers.PythonVariableGroup(s => 100)},
                    {"groupFactoryTotals", new Pricing.Helpers.PythonVariableGroup(s => 200)},
                    {"groupSellerTotals", new Pricing.Helpers.PythonVariableGroup(s => 300)},
                    {"groupCargoUnitTotals", new Pricing.Helpers.PythonVariableGroup(s => 10)},
                    {"groupInstallUnitTotals", new Pricing.Helpers.PythonVariableGroup(s => 20)},
                    {"groupManufacturingUnitTotals", new Pricing.Helpers.PythonVariableGroup(s => 30)},
                    {
                        "allActiveUnits", new[]
                        {
                            CreateTestScriptUnit(1),
                            CreateTestScriptUnit(2),
                            CreateTestScriptUnit(3),
                        }.ToList()
                    },
                    {"databaseFactory", new PelviVan.Data.Helpers.PythonDatabaseFactory()},
                };
                // allActiveUnits holds three sample units built by CreateTestScriptUnit with
                // indexes 1 to 3.
                return dictionary;
            }, true);

            // The help texts are looked up by localization key. The third argument is the English
            // fallback text.
            vm.Text1 = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>(
                "Loc.Sales.ScriptEditorHelpTextLine1", "Text",
                "Enter python script to run at the time of calculation");
            vm.Text2 = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>(
                "Loc.Sales.ScriptEditorHelpTextLine2", "Text",
                "Available variables: fusionTotal; factoryTotal; sellerTotal; cargoUnitsTotal; installUnitsTotal; manufacturingUnitsTotal; postalCode; groupFusionTotals[\"groupName\"]; groupFactoryTotals[\"groupName\"]; groupSellerTotals[\"groupName\"]; groupCargoUnitTotals[\"groupName\"]; groupInstallUnitTotals[\"groupName\"]; groupManufacturingUnitTotals[\"groupName\"]");

            Services.Get<IDialog>()
                .ShowDialog(vm, 600, 600)
                ;

            // A null Result leaves the existing script unchanged. Any other result, even an empty
            // string, replaces it.
            if (vm.Result != null)
                PythonScript = vm.Result;
        }

        /// <summary>
        /// Builds a sample unit for the script editor. The index sets the code, name, description
        /// and all three unit counts. For example, index 2 gives "CODE 2" with 2 cargo, 2 install
        /// and 2 manufacturing units. Quantity is always 1 and every price is 100.
        /// </summary>
        IUnit CreateTestScriptUnit(int index)
        {
            return new Unit
            {
                OrderCode = $"CODE {index}",
                Name = $"Name {index}",
                Description = $"Description {index}",
                Dimensions = new Dimensions { X = 100, Y = 200, Z = 300 },
                CargoUnits = index,
                InstallUnits = index,
                ManufacturingUnits = index,
                Qty = 1,
                Price = new UnitPrice
                {
                    Basic = 100,
                    Retail = 100,
                    Trade = 100
                },
            };
        }

        /// <summary>
        ///     CanExecute event for <see cref="EditPythonScriptCommand" />.
        /// </summary>
        /// <param name="param">parameter</param>
        /// <returns>code that value is applicable for this action</returns>
        bool EditPythonScriptCommandCanExecute(object param)
        {
            // Editing is allowed in every mode, not only Python.
            return true;
        }

        #endregion

        #endregion
    }
}
