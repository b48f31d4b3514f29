/*
 * Edits one general text field definition: its scope, number, name, order, field type, location,
 * title, default value and, for selection fields, its possible values. Assigning GeneralText,
 * directly or through the second constructor, loads every bindable property from the entity.
 * Commit writes the values back, creating and adding the entity when none exists, then prunes or
 * commits possible values according to the field type. The settings view model supplies the
 * sibling list used to reject duplicate numbers, and the edit command opens a dialog built around
 * this instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.UI;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public class GeneralTextViewModel : ViewModelBase, IDataErrorInfo
    {
        private string _name = string.Empty;
        private GeneralText _generalText;
        private int _number;
        private GeneralTextSettingsViewModel _generalTextSettings;
        private int _order = 1;
        private FieldType _fieldType = FieldType.String;

        /// <summary>
        /// A new, uncommitted text starts with an empty default value, no possible values, order 1
        /// and type String. GeneralText stays null until Commit.
        /// </summary>
        public GeneralTextViewModel(GeneralTextScope scope)
        {
            GeneralTextScope = scope;
            DefaultValue = new GeneralTextPossibleValueViewModel();
            PossibleValues = new System.Collections.ObjectModel.ObservableCollection<GeneralTextPossibleValueViewModel>();
        }

        public GeneralTextScope GeneralTextScope { get; private set; }

        public GeneralTextViewModel(GeneralText generalText, GeneralTextSettingsViewModel settingsViewModel)
        {
            _generalTextSettings = settingsViewModel;

            // Assigning GeneralText runs Load, which replaces every bindable value, including
            // DefaultValue and PossibleValues, with the entity's data.
            GeneralText = generalText;
            GeneralTextScope = generalText.FieldScope;
        }

        public GeneralText GeneralText
        {
            get { return _generalText; }
            set
            {
                _generalText = value;
                OnPropertyChanged(nameof(GeneralText));
                // Load runs on every assignment, so any edits in this view model that are not
                // committed are overwritten.
                Load();
            }
        }

        public GeneralTextSettingsViewModel GeneralTextSettings
        {
            get { return _generalTextSettings; }
            // No change notification is raised; within this class the value is read only by the
            // duplicate-number check.
            set { _generalTextSettings = value; }
        }

        public int Order
        {
            get { return _order; }
            set
            {
                _order = value;
                OnPropertyChanged(nameof(Order));
            }
        }

        public int Number
        {
            get { return _number; }
            set
            {
                _number = value;
                OnPropertyChanged(nameof(Number));
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private bool _editableInUnions;
        public bool EditableInUnions
        {
            get { return _editableInUnions; }
            set
            {
                _editableInUnions = value;
                OnPropertyChanged(nameof(EditableInUnions));
            }
        }

        private bool _showOnMainTab;
        public bool ShowOnMainTab
        {
            get { return _showOnMainTab; }
            set
            {
                _showOnMainTab = value;
                OnPropertyChanged(nameof(ShowOnMainTab));
            }
        }

        public FieldType FieldType
        {
            get { return _fieldType; }
            set
            {
                _fieldType = value;
                OnPropertyChanged(nameof(FieldType));

                // Changing the type clears the default value's text. During Load this happens
                // before DefaultValue is replaced, so it clears the old default, not the loaded
                // one. On the first Load from the second constructor DefaultValue is still null,
                // which is why the check is needed.
                if (DefaultValue != null)
                {
                    DefaultValue.Value = string.Empty;
                }
            }
        }

        private FieldLocation _fieldLocation;
        public FieldLocation FieldLocation
        {
            get { return _fieldLocation; }
            set
            {
                _fieldLocation = value;
                OnPropertyChanged(nameof(FieldLocation));
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private GeneralTextPossibleValueViewModel _defaultValue;
        public GeneralTextPossibleValueViewModel DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                _defaultValue = value;
                OnPropertyChanged(nameof(DefaultValue));
            }
        }

        public void Delete(ISalesDataContext entities)
        {
            // A text that was never committed has no entity, so nothing is deleted.
            if (GeneralText == null)
            {
                return;
            }

            entities.GeneralTextRepository.Delete(GeneralText);
        }

        private void Load()
        {
            // With no entity, the current values are kept as they are.
            if (GeneralText == null)
            {
                return;
            }

            GeneralTextScope = GeneralText.FieldScope;
            Order = GeneralText.Order;
            Number = GeneralText.Number;
            Name = GeneralText.Name;
            FieldType = GeneralText.FieldType;
            ShowOnMainTab = GeneralText.ShowOnMainTab;
            EditableInUnions = GeneralText.EditableInUnions;

            // GeneralTextDefaultValue may be null, but a wrapper is created either way, so
            // DefaultValue is not null after Load.
            DefaultValue = new GeneralTextPossibleValueViewModel(GeneralText.GeneralTextDefaultValue);
            PossibleValues = new System.Collections.ObjectModel.ObservableCollection<GeneralTextPossibleValueViewModel>(GeneralText.GeneralTextPossibleValues.Select(o => new GeneralTextPossibleValueViewModel(o)));

            FieldLocation = GeneralText.FieldLocation;
            Title = GeneralText.Title;
        }

        public void Commit(ISalesDataContext entities)
        {
            if (GeneralText == null)
            {
                // The field is set directly so the GeneralText setter does not run Load and
                // overwrite the values about to be written from this view model.
                _generalText = entities.CreateObject<GeneralText>();
                entities.AddObject(_generalText);
            }

            GeneralText.Name = Name;
            GeneralText.Number = Number;
            GeneralText.Order = Order;
            GeneralText.FieldType = FieldType;
            GeneralText.ShowOnMainTab = ShowOnMainTab;
            GeneralText.EditableInUnions = EditableInUnions;
            GeneralText.FieldScope = GeneralTextScope;
            GeneralText.FieldLocation = FieldLocation;
            GeneralText.Title = Title;

            // For any type other than Selection, every possible value except the default is
            // deleted from the context and removed from the list. ToList iterates over a copy, so
            // PossibleValues can be changed inside the loop.
            if (GeneralText.FieldType != FieldType.Selection && PossibleValues != null)
            {
                foreach (GeneralTextPossibleValueViewModel item in PossibleValues.ToList())
                {
                    // The default is skipped because it is still committed below for non-Date
                    // types.
                    if (item.GeneralTextPossibleValue == DefaultValue.GeneralTextPossibleValue)
                    {
                        continue;
                    }

                    if (item.GeneralTextPossibleValue != null)
                    {
                        entities.DeleteObject(item.GeneralTextPossibleValue);
                    }

                    PossibleValues.Remove(item);
                }
            }

            // Date fields keep no stored default. An existing default entity is removed from
            // PossibleValues (matched by Id), deleted from the context, and the wrapper is
            // cleared. Every other type commits the default against the entity.
            if (GeneralText.FieldType != FieldType.Date)
            {
                DefaultValue.Commit(_generalText);
            }
            else if (DefaultValue.GeneralTextPossibleValue != null)
            {
                GeneralTextPossibleValueViewModel item = PossibleValues.FirstOrDefault(x => x.GeneralTextPossibleValue.Id == DefaultValue.GeneralTextPossibleValue.Id);
                if (item != null)
                {
                    PossibleValues.Remove(item);
                }

                entities.DeleteObject(DefaultValue.GeneralTextPossibleValue);
                DefaultValue.Clear();
            }

            // String fields skip this step. For other types, each remaining wrapper is committed,
            // then entity values whose text no longer appears in PossibleValues are removed from
            // the entity's collection, though not deleted from the context. Example: entity values
            // A, B, C with PossibleValues A, C removes B.
            if (PossibleValues != null && GeneralText.FieldType != FieldType.String)
            {
                foreach (GeneralTextPossibleValueViewModel viewModel in PossibleValues.ToList())
                {
                    viewModel.Commit(_generalText);
                }

                foreach (GeneralTextPossibleValue possibleValue in GeneralText.GeneralTextPossibleValues.Where(o => PossibleValues.All(v => v.Value != o.Value)).ToList())
                {
                    GeneralText.GeneralTextPossibleValues.Remove(possibleValue);
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<GeneralTextPossibleValueViewModel> PossibleValues { get; set; }

        #region Edit values command

        private RelayCommand _editPossibleValuesCommand;

        public RelayCommand EditPossibleValuesCommand
        {
            // The button caption comes from the localization dictionary, with Edit... as the
            // fallback text.
            get { return _editPossibleValuesCommand ?? (_editPossibleValuesCommand = new RelayCommand(EditPossibleValuesCommandExecuted, EditPossibleValuesCommandCanExecute, LanguageDictionary.Current.Translate<string>("Loc.Common.ButtonEdit", "Content", "Edit..."))); }
        }

        private void EditPossibleValuesCommandExecuted(object param)
        {
            GeneralTextPossibleValuesEditorViewModel viewModel = new GeneralTextPossibleValuesEditorViewModel(this);
            Services.Get<IDialog>().ShowDialog(viewModel, 500, 500);
        }

        private bool EditPossibleValuesCommandCanExecute(object param)
        {
            // Possible values are edited only for Selection fields, so the command is disabled for
            // every other type.
            return FieldType == FieldType.Selection;
        }

        #endregion

        public override string this[string columnName]
        {
            get
            {
                // The check runs for the Number column and for the whole object (empty name), and
                // only when a settings view model is present. The scope-only constructor leaves it
                // null, so no check is made. A sibling with the same Number, other than this
                // instance, triggers the message.
                if ((columnName == nameof(Number) || string.IsNullOrEmpty(columnName)) && _generalTextSettings != null && _generalTextSettings.GeneralTexts.Any(o => o.Number == Number && o != this))
                {
                    return "The number is already is use";
                }

                // A valid value yields an empty string rather than null.
                return string.Empty;
            }
        }
    }
}
