/*
 * Wraps one editable value for data binding, with change notification for the value and for its
 * empty and read-only flags. An optional validation callback can veto a new value, and an optional
 * change callback runs after each accepted change.
 */
using System;

namespace NormeRa.ViewModels.OrderSettings
{
    public class Cell<T> : Common.Utils.Observable
    {
        private T _value;
        private bool _isReadOnly;
        private bool _isEmpty;
        private readonly Action<T> _valueChangedCallback;
        private readonly Func<T, bool> _isValidValueCallback;

        public Cell(bool isReadOnly, bool isEmpty, Action<T> valueChangedCallback = null, Func<T, bool> isValidValueCallback = null, T initialValue = default(T))
        {
            IsEmpty = isEmpty;
            IsReadOnly = isReadOnly;
            _valueChangedCallback = valueChangedCallback;
            _isValidValueCallback = isValidValueCallback;
            // The initial value goes straight into the field, so it skips validation and raises
            // neither a notification nor the change callback.
            _value = initialValue;
        }

        public Cell()
            : this(false, false)
        {
        }

        /// <summary>
        /// A cell over an entity value. A locked cell (one that belongs to another entity) is shown
        /// empty, and is read-only only when readOnlyWhenLocked is set.
        /// </summary>
        public Cell(bool locked, bool readOnlyWhenLocked, T entityValue)
            : this(locked && readOnlyWhenLocked, locked, null, null, entityValue)
        {
        }

        public T Value
        {
            get { return _value; }
            set
            {
                // A rejected value is dropped silently: the old value stays and nothing is
                // notified.
                if (_isValidValueCallback != null && !_isValidValueCallback(value)) return;
                // Equal values are ignored, but when the current value is null any incoming value,
                // null included, is stored and announced.
                if (_value != null && _value.Equals(value)) return;
                _value = value;
                OnPropertyChanged("Value");
                // The callback runs after the binding notification and receives the value just
                // stored.
                _valueChangedCallback?.Invoke(_value);
            }
        }

        public bool IsEmpty
        {
            get { return _isEmpty; }
            set
            {
                _isEmpty = value;
                OnPropertyChanged("IsEmpty");
            }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Lets a cell stand wherever a T is expected, by reading its Value.
        /// </summary>
        public static implicit operator T(Cell<T> cell)
        {
            return cell.Value;
        }
    }
}
