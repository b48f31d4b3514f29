/*
 * Wraps one GeneralTextPossibleValue for editing. Load copies the entity's Value, and whether it
 * is its GeneralText's default, into bindable properties, and edits change only those properties.
 * Commit later writes them into a given GeneralText, creating the entity if none is wrapped. Clone
 * gives a new view model over the same entity carrying the current unsaved Value and IsDefault, so
 * an editor can work on copies until it commits.
 */
using System;
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public class GeneralTextPossibleValueViewModel : ViewModelBase
    {
        private GeneralTextPossibleValue _generalTextPossibleValue;
        private string _value;
        private bool _isDefault;

        /// <summary>
        /// Leaves the entity null; Commit creates one on first save.
        /// </summary>
        public GeneralTextPossibleValueViewModel()
        {
        }

        public GeneralTextPossibleValueViewModel(GeneralTextPossibleValue generalTextPossibleValue)
        {
            _generalTextPossibleValue = generalTextPossibleValue;
            Load();
        }

        public GeneralTextPossibleValue GeneralTextPossibleValue
        {
            get { return _generalTextPossibleValue; }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public bool IsDefault
        {
            get { return _isDefault; }
            set
            {
                _isDefault = value;
                OnPropertyChanged("IsDefault");
            }
        }

        public void Clear()
        {
            // Drops only the entity reference; Value and IsDefault keep their values, so a later
            // Commit creates a new entity with a fresh Guid.
            _generalTextPossibleValue = null;
        }

        public void Load()
        {
            if (_generalTextPossibleValue == null)
                return ;
            Value = _generalTextPossibleValue.Value;
            // IsDefault is set only when the entity has a GeneralText, and the test compares
            // references, not values.
            if (_generalTextPossibleValue.GeneralText != null)
                IsDefault = _generalTextPossibleValue.GeneralText.GeneralTextDefaultValue == _generalTextPossibleValue;
        }

        public void Commit(GeneralText generalText)
        {
            if (generalText == null)
                throw new ArgumentNullException("generalText");

            // The null check comes before entity creation, so a value that was never set adds
            // nothing to the GeneralText.
            if (Value == null)
                return;

            if (_generalTextPossibleValue == null)
            {
                _generalTextPossibleValue = new GeneralTextPossibleValue();
                _generalTextPossibleValue.Id = Guid.NewGuid();
            }

            // The Contains check keeps repeated commits from adding the same entity twice.
            if (!generalText.GeneralTextPossibleValues.Contains(_generalTextPossibleValue))
                generalText.GeneralTextPossibleValues.Add(_generalTextPossibleValue);

            // For String fields every committed value becomes the default whatever IsDefault says,
            // so when several are committed the last one wins.
            if (IsDefault || generalText.FieldType == FieldType.String)
                generalText.GeneralTextDefaultValue = _generalTextPossibleValue;

            _generalTextPossibleValue.Value = Value;
        }

        public GeneralTextPossibleValueViewModel Clone()
        {
            // The constructor runs Load first; the initializer then overwrites Value and IsDefault
            // with the current in-memory edits.
            GeneralTextPossibleValueViewModel vm = new GeneralTextPossibleValueViewModel(_generalTextPossibleValue)
            {
                IsDefault = IsDefault,
                Value = Value
            };
            return vm;
        }
    }
}
