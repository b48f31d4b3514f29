/*
 * Editing dialog for the possible values of one GeneralTextViewModel. It works on clones of the
 * source list, so closing without saving leaves the source untouched. Only Save hands the edited
 * collection and the chosen default back to the source. It listens to IsDefault on each item,
 * hooking items added later and unhooking removed ones, and clears the flag on the others whenever
 * one item is marked default.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public class GeneralTextPossibleValuesEditorViewModel : ViewModelBase
    {
        private GeneralTextViewModel _generalTextViewModel;
        private ObservableCollection<GeneralTextPossibleValueViewModel> _possibleValues;
        private ICommand _cancelCommand;
        private ICommand _saveCommand;

        /// <summary>
        /// Set for the duration of ResetIsDefaultForAllBut so that a nested call made while its
        /// loop runs returns at once.
        /// </summary>
        private bool _isResettingIsDefaultProperties;

        public GeneralTextPossibleValuesEditorViewModel(GeneralTextViewModel generalTextViewModel)
        {
            if (generalTextViewModel == null)
                throw new ArgumentNullException("generalTextViewModel");

            _generalTextViewModel = generalTextViewModel;
            // Cloning keeps edits away from the source view models until SaveCommand copies the
            // collection back.
            PossibleValues = new ObservableCollection<GeneralTextPossibleValueViewModel>(_generalTextViewModel.PossibleValues.Select(o => o.Clone()));
            PossibleValues.CollectionChanged += PossibleValuesOnCollectionChanged;
            foreach (GeneralTextPossibleValueViewModel vm in PossibleValues) // hook IsDefault change for each PossibleValueViewModel
                vm.PropertyChanged += PossibleValueOnPropertyChanged;
        }

        private void PossibleValuesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Added items are hooked so that checking their IsDefault also clears the others.
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (GeneralTextPossibleValueViewModel vm in args.NewItems.OfType<GeneralTextPossibleValueViewModel>()) // hook IsDefault change
                    vm.PropertyChanged += PossibleValueOnPropertyChanged;
            }

            // Unhooking stops a removed item from still clearing the defaults of the remaining
            // items.
            if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (GeneralTextPossibleValueViewModel vm in args.OldItems.OfType<GeneralTextPossibleValueViewModel>())
                    vm.PropertyChanged -= PossibleValueOnPropertyChanged;
            }
        }

        private void PossibleValueOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsDefault")
            {
                GeneralTextPossibleValueViewModel vm = (GeneralTextPossibleValueViewModel)sender;
                // Only switching a value on triggers the reset; switching it off can leave no
                // default, which Save then rejects.
                if (vm.IsDefault)
                    ResetIsDefaultForAllBut(vm);
            }
        }

        /// <summary>
        /// Example: with A, B and C where A is default, checking C calls this with C, and A and B
        /// are set to false.
        /// </summary>
        private void ResetIsDefaultForAllBut(GeneralTextPossibleValueViewModel dontResetThisPossibleValueViewModel)
        {
            if (_isResettingIsDefaultProperties)
                return;
            _isResettingIsDefaultProperties = true;
            foreach (GeneralTextPossibleValueViewModel vm in PossibleValues)
            {
                if (vm == dontResetThisPossibleValueViewModel) continue;
                vm.IsDefault = false;
            }
            _isResettingIsDefaultProperties = false;
        }

        public ObservableCollection<GeneralTextPossibleValueViewModel> PossibleValues
        {
            get { return _possibleValues; }
            set
            {
                _possibleValues = value;
                OnPropertyChanged("PossibleValues");
            }
        }

        public override string Display
        {
            get
            {
                return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabGeneralTexts.GeneralTextPossibleValuesEditorDisplay", "Text", "Value editor");
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelCommandExecuted, CancelCommandCanExecute)); }
        }

        private void CancelCommandExecuted(object param)
        {
            // Nothing is copied back, so the cloned edits are discarded.
            Close();
        }

        private bool CancelCommandCanExecute(object param)
        {
            return true;
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand ?? (_saveCommand = new RelayCommand(SaveCommandExecuted, SaveCommandCanExecute)); }
        }

        private void SaveCommandExecuted(object param)
        {
            // SingleOrDefault expects at most one default, which the IsDefault handler keeps
            // whenever a user checks one.
            GeneralTextPossibleValueViewModel defaultValue = PossibleValues.SingleOrDefault(o => o.IsDefault);
            if (defaultValue == null)
            {
                string msg = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabGeneralTexts.GeneralTextPossibleValuesEditor.DefaultValueNotSet", "Text", "Please select a default value for this general text.");
                Services.Get<IMessage>().ShowDialog(msg, Common.UI.Windows.MessageType.Critical);
                return ;
            }

            // The source receives this editor's collection instance of clones; the entities
            // themselves change only when each item's Commit runs.
            _generalTextViewModel.PossibleValues = PossibleValues;
            _generalTextViewModel.DefaultValue = defaultValue;

            Close();
        }

        private bool SaveCommandCanExecute(object param)
        {
            return true;
        }
    }
}
