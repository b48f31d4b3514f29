/*
 * Edits one extra toolbar button: its name, its script in an embedded ScriptEditorViewModel, and
 * its list of variables. Changes stay in this object until EndEdit(context) writes them. EndEdit
 * creates the button entity if the button is new, deletes removed variables that were saved,
 * creates entities for new variables and links them to the button, then copies the name and the
 * script. Validation checks the name and the script, and for an empty column name it also passes
 * on the first variable error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Common.UI.MVVM;
using Common.UI.ViewModels;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class ExtraToolbarButtonViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Private Fields

        private string _name = string.Empty;

        private ExtraToolbarButtonVariableViewModel _selectedVariable;
        /// <summary>
        /// Holds only removed variables that already had an entity; unsaved ones are just dropped
        /// from Variables.
        /// </summary>
        private readonly List<ExtraToolbarButtonVariableViewModel> _deletedVariables = new List<ExtraToolbarButtonVariableViewModel>();

        private ICommand _addVariableCommand;
        private ICommand _deleteVariableCommand;
        private ScriptEditorViewModel _scriptEditor;

        #endregion

        #region Constructors

        /// <summary>
        /// A button built this way has no Entity; EndEdit creates one on the first save.
        /// </summary>
        public ExtraToolbarButtonViewModel()
        {
            Name = string.Empty;
            Variables = new ObservableCollection<ExtraToolbarButtonVariableViewModel>();
            ScriptEditor = new ScriptEditorViewModel(string.Empty);
            // The editor is shown inside the settings tab, so its own OK and Cancel buttons are
            // hidden; the script is read from it in EndEdit.
            ScriptEditor.ShowOkCancelButtons = false;
        }

        public ExtraToolbarButtonViewModel(ExtraToolbarButton extraToolbarButton)
        {
            Name = extraToolbarButton.DisplayName;
            // Each stored variable entity gets its own wrapper that keeps a reference to that
            // entity.
            Variables = new ObservableCollection<ExtraToolbarButtonVariableViewModel>(
                   extraToolbarButton.ExtraToolbarButtonVariables.Select(o => new ExtraToolbarButtonVariableViewModel(o)));

            ScriptEditor = new ScriptEditorViewModel(extraToolbarButton.PythonScript);
            ScriptEditor.ShowOkCancelButtons = false;

            Entity = extraToolbarButton;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Null marks a button that was never saved; only EndEdit sets it after construction.
        /// </summary>
        public ExtraToolbarButton Entity { get; private set; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public ObservableCollection<ExtraToolbarButtonVariableViewModel> Variables { get; private set; }

        public ExtraToolbarButtonVariableViewModel SelectedVariable
        {
            get { return _selectedVariable; }
            set
            {
                _selectedVariable = value;
                OnPropertyChanged("SelectedVariable");
            }
        }

        public ScriptEditorViewModel ScriptEditor
        {
            get { return _scriptEditor; }
            set
            {
                _scriptEditor = value;
                OnPropertyChanged("ScriptEditor");
            }
        }
        #endregion

        #region AddVariableCommand

        public ICommand AddVariableCommand
        {
            get
            {
                return _addVariableCommand ??
                       (_addVariableCommand = new RelayCommand(AddVariableCommandExecuted,
                                                             AddVariableCommandCanExecute));
            }
        }

        private void AddVariableCommandExecuted(object param)
        {
            // The new variable has no entity; EndEdit creates one for it.
            Variables.Add(new ExtraToolbarButtonVariableViewModel());
        }

        private bool AddVariableCommandCanExecute(object param)
        {
            return true;
        }
        #endregion

        #region DeleteVariableCommand

        public ICommand DeleteVariableCommand
        {
            get
            {
                return _deleteVariableCommand ??
                       (_deleteVariableCommand = new RelayCommand(DeleteVariableCommandExecuted,
                                                      DeleteVariableCommandCanExecute));
            }
        }

        private void DeleteVariableCommandExecuted(object param)
        {
            // DeleteVariableCommandCanExecute guarantees a selection, so SelectedVariable is not
            // null here.
            if (SelectedVariable.Entity!=null)
            { _deletedVariables.Add(SelectedVariable); }
            Variables.Remove(SelectedVariable);
        }

        private bool DeleteVariableCommandCanExecute(object param)
        {
            return SelectedVariable != null;
        }

        #endregion
        public void EndEdit(ISalesDataContext context)
        {
            // New button: the entity is created, added to the context and given a fresh Id before
            // any variable is linked to it.
            if (Entity == null)
            {
                Entity = context.CreateObject<ExtraToolbarButton>();
                context.AddObject(Entity);
                Entity.Id = Guid.NewGuid();
            }

            // Removed saved variables are deleted first, and the list is cleared so a repeated
            // EndEdit does not delete them twice.
            foreach (var variable in _deletedVariables)
            {
                context.DeleteObject(variable.Entity);
            }
            _deletedVariables.Clear();
            foreach (var variable in Variables)
            {
                if (variable.Entity == null)
                {
                    // New variables get an entity, a fresh Id and a link to this button's entity
                    // before their fields are copied.
                    variable.Entity=context.CreateObject<ExtraToolbarButtonVariable>();
                    variable.Entity.Id=Guid.NewGuid();
                    variable.Entity.ExtraToolbarButton = Entity;
                }
                variable.EndEdit();
            }
            Entity.DisplayName = Name;
            // The script is stored as the editor returns it at this moment.
            Entity.PythonScript = ScriptEditor.GetScript();
        }

        #region IDataErrorInfo Members

        public override string this[string columnName]
        {
            get
            {
                if (columnName == "Name" || columnName == string.Empty)
                {
                    if (string.IsNullOrWhiteSpace(Name))
                    { return "Button name must not be empty"; }
                }
                if (columnName == "PythonScript" || columnName == string.Empty)
                {
                    if (string.IsNullOrWhiteSpace(ScriptEditor.GetScript()))
                    { return "Button's python script must not be empty"; }
                }
                // Variable errors count only for the whole-object check (empty column name), not
                // for a single field.
                if (columnName == string.Empty)
                {
                    var variableWithError = Variables.FirstOrDefault(o => !string.IsNullOrWhiteSpace(o.Error));
                    if (variableWithError != null)
                    { return variableWithError.Error; }
                }

                return null;
            }
        }

        #endregion
    }
}
