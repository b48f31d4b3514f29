/*
 * Holds one value that is shown and edited for many objects at once. GetValueFrom reads a value
 * from every object, then sets Value together with IsMixed (objects disagree) and IsNull (no value
 * or the type's default). Setting Value to something different marks IsModified. SetValueTo then
 * writes Value back to every object, either through a property found by name or through a setter
 * delegate, and does nothing unless IsModified is set. The expected order is GetValueFrom, then
 * edits, then SetValueTo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Common.UI.Helpers
{
    public class MassEditorProperty<T> : MVVM.ViewModelBase
    {
        #region --- Properties ---
        private bool _isModified;
        private bool _isNull;
        private bool _isMixed;
        private T _value;

        public T Value
        {
            get { return _value; }
            set
            {
                // Changes only when the new value differs, so setting the same value neither marks
                // IsModified nor raises a notification. Null to null counts as no change, and
                // Equals runs only when the current value is not null.
                if ((_value == null && value != null) || (_value != null && !_value.Equals(value)))
                {
                    IsModified = true;
                    _value = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsMixed
        {
            get { return _isMixed; }
            set
            {
                _isMixed = value;
                OnPropertyChanged();
            }
        }

        public bool IsNull
        {
            get { return _isNull; }
            set
            {
                _isNull = value;
                OnPropertyChanged();
            }
        }

        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                _isModified = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region --- Methods ---

        public void GetValueFrom<TObject>(IEnumerable<TObject> collection, Func<TObject, T> getValue)
        {
            // Distinct uses the default equality of T. The query is lazy, so each Count and First
            // call enumerates the collection again.
            var sourceWithoutDuplicates = collection.Select(getValue).Distinct();
            if (sourceWithoutDuplicates.Count() > 1)
            {
                IsMixed = true;
                IsNull = false;
                // In the mixed case Value falls back to default(T), so an editor shows nothing
                // rather than one object's value.
                Value = default;
            }
            else if (sourceWithoutDuplicates.Count() == 1)
            {
                IsMixed = false;
                Value = sourceWithoutDuplicates.First();
                // A value equal to default(T) also counts as null. For an int property holding 0,
                // IsNull becomes true.
                if (Value == null || (Value != null && Value.Equals(default(T))))
                {
                    IsNull = true;
                }
                else
                {
                    IsNull = false;
                }
            }
            else
            {
                IsMixed = false;
                Value = default;
                IsNull = true;
            }

            // The Value assignments above go through the setter and may have set IsModified, so it
            // is reset last to mark the loaded state as unedited.
            IsModified = false;
        }

        public void SetValueTo<TObject>(IEnumerable<TObject> collection, string propertyName)
        {
            if (!IsModified)
            {
                return;
            }

            // Looks the property up on the static element type TObject by exact public name. If it
            // is missing, an IndexOutOfRangeException is thrown before any object is written.
            var targetProperty = typeof(TObject).GetProperty(propertyName);
            if (targetProperty == null)
            {
                throw new IndexOutOfRangeException($"Property {propertyName} does not exist on type {typeof(TObject).FullName}");
            }

            TypeDescriptor.GetConverter(typeof(T));

            foreach (var target in collection)
            {
                // Every object receives the same Value, including null or default when the editor
                // was cleared.
                targetProperty.SetValue(target, Value, null);
            }
        }

        public void SetValueTo<TObject>(IEnumerable<TObject> collection, Action<TObject, T> setValue)
        {
            if (!IsModified)
            {
                return;
            }

            foreach (var target in collection)
            {
                // The caller's delegate does the write, so no reflection or name lookup is
                // involved.
                setValue(target, Value);
            }
        }

        #endregion
    }
}
