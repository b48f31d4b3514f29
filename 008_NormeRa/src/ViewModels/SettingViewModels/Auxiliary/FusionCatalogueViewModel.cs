/*
 * Edits one fusion catalogue in the settings screen. Name, FusionId and an optional supplier are
 * held in bindable properties. Commit copies them onto the FusionCatalogue entity, first creating
 * and adding one when none is bound. When no supplier is chosen, the shown supplier name falls
 * back to the default supplier passed to the constructor. A duplicate FusionId is reported through
 * IDataErrorInfo, based on ExistingFusionCatalogueIds set by the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public class FusionCatalogueViewModel : ViewModelBase, IDataErrorInfo
    {
        private readonly Supplier _defaultSupplier;
        private int _fusionId;
        private FusionCatalogue _data;
        private Supplier _supplier;

        public FusionCatalogueViewModel(Supplier defaultSupplier)
        {
            _defaultSupplier = defaultSupplier;
        }

        public FusionCatalogueViewModel(Supplier defaultSupplier, FusionCatalogue fusionCatalogue)
            : this(defaultSupplier)
        {
            Data = fusionCatalogue;
            Name = fusionCatalogue.Name;
            FusionId = fusionCatalogue.FusionId;
            Supplier = fusionCatalogue.Supplier;
        }

        /// <summary>
        /// The default supplier's name is used only when Supplier is null. If both are null, the
        /// result is null.
        /// </summary>
        public string CalculatedSupplierName => Supplier == null ? _defaultSupplier?.Name : Supplier.Name;

        public Supplier Supplier
        {
            get { return _supplier; }
            set
            {
                _supplier = value;
                OnPropertyChanged(nameof(Supplier));
                // CalculatedSupplierName depends on Supplier, so its change is raised here as
                // well; without it, bindings would keep showing the old name.
                OnPropertyChanged(nameof(CalculatedSupplierName));
            }
        }

        /// <summary>
        /// The duplicate check counts matches in this list and reports an error only when the count
        /// is above one. A list that includes this catalogue's own id therefore flags a second
        /// occurrence, not the first.
        /// </summary>
        public IEnumerable<int> ExistingFusionCatalogueIds { set; get; }

        public FusionCatalogue Data
        {
            get { return _data; }
            set
            {
                _data = value;
                OnPropertyChanged(nameof(Data));
            }
        }

        private string _name = string.Empty;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public int FusionId
        {
            get { return _fusionId; }
            set
            {
                _fusionId = value;
                OnPropertyChanged(nameof(FusionId));
            }
        }

        public void Commit(ISalesDataContext context)
        {
            if (Data == null)
            {
                // Data keeps the newly created entity, so a second Commit updates the same object
                // instead of adding another.
                Data = context.CreateObject<FusionCatalogue>();
                Data.Id = Guid.NewGuid();
                context.AddObject(Data);
            }

            Data.Name = Name;
            Data.FusionId = FusionId;
            // A null Supplier is stored as is, and CalculatedSupplierName then shows the default
            // supplier.
            Data.Supplier = Supplier;            
        }

        internal void Delete(ISalesDataContext valvaRoSalesEntities)
        {
            // A catalogue that was never committed has no entity, so there is nothing to delete.
            if (Data != null)
            {
                valvaRoSalesEntities.FusionCatalogueRepository.Delete(Data);
            }
        }

        #region ResetSupplierToNullCommand

        private ICommand _resetSupplierToNullCommand;

        public ICommand ResetSupplierToNullCommand
        {
            get { return _resetSupplierToNullCommand ?? (_resetSupplierToNullCommand = new RelayCommand(ResetSupplierToNullCommandExecuted, ResetSupplierToNullCommandCanExecute)); }
        }

        private void ResetSupplierToNullCommandExecuted(object param)
        {
            Supplier = null;
        }

        private bool ResetSupplierToNullCommandCanExecute(object param)
        {
            // Disabled while no supplier is set, because clearing it would change nothing.
            return Supplier != null;
        }

        #endregion

        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(FusionId):
                    // An empty column name asks for the whole object's error, so the duplicate
                    // message also appears as an object-level error.
                    case "":
                        // Example: with ids [3, 5, 3] and FusionId 3 the count is 2, so the
                        // message is returned. With a null list, ?. yields null, the comparison is
                        // false, and no error is returned.
                        if (ExistingFusionCatalogueIds?.Count(o => o == FusionId) > 1)
                            return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabFusionCatalogues.DuplicateFusionId", "Text", "A fusion catalogue with this FusionId is already present in the database.");
                        break;
                }
                return null;
            }
        }
    }
}
