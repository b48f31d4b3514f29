/*
 * Edits the global list of extra toolbar buttons as a settings tab. The first time the tab becomes
 * active, Init loads every ExtraToolbarButton entity from the context and wraps each one in an
 * ExtraToolbarButtonViewModel. The add and delete commands then change only this in-memory list,
 * and deletions of buttons that were already saved are remembered in _deletedButtons. EndEdit
 * pushes everything into the context: removed buttons are deleted with their variables, then each
 * remaining button writes its own fields. Validation reports the error of the first button that
 * has one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class ExtraToolbarButtonSettingsViewModel : BaseSettingsViewModel, IDataErrorInfo
    {
        #region Private Fields

        /// <summary>
        /// Stays null until the first activation runs Init; the error indexer returns null while it
        /// is null.
        /// </summary>
        private ObservableCollection<ExtraToolbarButtonViewModel> _extraToolbarButtons;
        private ExtraToolbarButtonViewModel _selectedExtraToolbarButton;

        /// <summary>
        /// Holds only buttons that already had an entity when removed. Buttons added and removed
        /// before a save are simply dropped, because there is nothing in the context to delete.
        /// </summary>
        private readonly List<ExtraToolbarButtonViewModel> _deletedButtons = new List<ExtraToolbarButtonViewModel>();

        private ICommand _addButtonCommand;
        private ICommand _deleteButtonCommand;

        /// <summary>
        /// Set after the first load, so later activations keep the current in-memory list and its
        /// unsaved edits instead of reloading from the context.
        /// </summary>
        private bool _alreadyInitialized;

        #endregion

        #region Constructors

        public ExtraToolbarButtonSettingsViewModel(ISalesDataContext context)
            : base(context)
        {
            // Extra toolbar buttons are stored once for the whole installation, not per user or
            // group.
            SettingsTabScope = SettingsTabScopes.OnlyGlobalSettings;
        }

        #endregion

        #region Public Properties

        public override string Display
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabExtraToolbarButtonSettings", "Header", "Extra toolbar buttons"); }
        }

        public ObservableCollection<ExtraToolbarButtonViewModel> ExtraToolbarButtons
        {
            get { return _extraToolbarButtons; }
            set
            {
                _extraToolbarButtons = value;
                OnPropertyChanged("ExtraToolbarButtons");
            }
        }

        public ExtraToolbarButtonViewModel SelectedExtraToolbarButton
        {
            get { return _selectedExtraToolbarButton; }
            set
            {
                _selectedExtraToolbarButton = value;
                OnPropertyChanged("SelectedExtraToolbarButton");
            }
        }

        #endregion

        #region Protected Methods

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();
            if (IsActive)
            { Init(); }
        }

        #endregion

        #region Private Methods

        private void Init()
        {
            if (_alreadyInitialized)
            { return; }

            // ToList runs the query before the projection, so the wrappers are built from
            // in-memory entities.
            var extraToolbarButtons = Context.GetQuery<ExtraToolbarButton>()
                                          .ToList()
                                          .Select(o => new ExtraToolbarButtonViewModel(o));

            ExtraToolbarButtons = new ObservableCollection<ExtraToolbarButtonViewModel>(extraToolbarButtons);

            _alreadyInitialized = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Removed buttons are handled first. Each button's variable entities, also those taken
        /// off its list before the button was removed, are deleted before the button entity itself.
        /// </summary>
        public override void EndEdit()
        {
            // The base class finishes its own edit before this class deletes entities or writes
            // button fields.
            base.EndEdit();
            foreach (var extraToolbarButton in _deletedButtons)
            {
                // Iterating a ToList snapshot keeps the loop independent of any change
                // DeleteObject makes to the button's variable collection.
                foreach (var variable in extraToolbarButton.Entity.ExtraToolbarButtonVariables.ToList())
                {
                    Context.DeleteObject(variable);
                }
                Context.DeleteObject(extraToolbarButton.Entity);
            }
            // Clearing the list stops a second EndEdit from deleting the same entities again.
            _deletedButtons.Clear();

            // Each remaining button writes itself, and a button added in this session creates its
            // entity inside its own EndEdit.
            foreach (var extraToolbarButton in ExtraToolbarButtons)
            {
                extraToolbarButton.EndEdit(Context);
            }
        }
        #endregion

        #region AddButtonCommand

        public ICommand AddButtonCommand
        {
            get
            {
                return _addButtonCommand ??
                       (_addButtonCommand = new RelayCommand(AddButtonCommandExecuted,
                                                             AddButtonCommandCanExecute));
            }
        }

        private void AddButtonCommandExecuted(object param)
        {
            ExtraToolbarButtonViewModel extraToolbarButtonViewModel = new ExtraToolbarButtonViewModel();
            ExtraToolbarButtons.Add(extraToolbarButtonViewModel);
            // Selecting the new button at once opens it for editing.
            SelectedExtraToolbarButton = extraToolbarButtonViewModel;
        }

        private bool AddButtonCommandCanExecute(object param)
        {
            return true;
        }
        #endregion

        #region DeleteButtonCommand

        public ICommand DeleteButtonCommand
        {
            get
            {
                return _deleteButtonCommand ??
                       (_deleteButtonCommand = new RelayCommand(DeleteButtonCommandExecuted,
                                                      DeleteButtonCommandCanExecute));
            }
        }

        private void DeleteButtonCommandExecuted(object param)
        {
            // A button without an entity was never saved, so removing it from the list is enough.
            if (SelectedExtraToolbarButton.Entity != null)
            { _deletedButtons.Add(SelectedExtraToolbarButton); }
            ExtraToolbarButtons.Remove(SelectedExtraToolbarButton);
        }

        private bool DeleteButtonCommandCanExecute(object param)
        {
            // Delete is only enabled with a selection, so the execute method can dereference
            // SelectedExtraToolbarButton.
            return (SelectedExtraToolbarButton != null);
        }

        #endregion

        #region IDataErrorInfo Members

        public override string this[string columnName]
        {
            get
            {
                // columnName is ignored, so every column shows the same message. With buttons A
                // (valid) and B (blank name), any column reports B's error.
                if (ExtraToolbarButtons == null)
                { return null; }

                var buttonWithError = ExtraToolbarButtons.FirstOrDefault(o => !string.IsNullOrWhiteSpace(o.Error));

                if (buttonWithError != null)
                { return buttonWithError.Error; }

                return null;
            }
        }

        #endregion

    }
}
