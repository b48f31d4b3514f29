/*
 * Holds a setting that either has its own value or falls back to a default. The own value is kept
 * as an object, so null means the default applies, and CalculatedValue returns whichever is in
 * effect. Setting CalculatedValue can be vetoed by CanSetValueSetCallback and then notifies
 * OwnValueSetCallback. SetOwnValueWithoutCallback skips both callbacks and only raises change
 * notifications.
 */
using System;

namespace Common.Utils
{
    public class ValueWithDefault<T> : Observable, IValueWithDefault
    {
        public ValueWithDefault()
        {
        }

        /// <summary>
        /// ownValue is typed as object so that null can be passed to start at the default.
        /// </summary>
        public ValueWithDefault(object ownValue, T defaultValue) : this()
        {
            DefaultValue = defaultValue;
            SetOwnValueWithoutCallback(ownValue);
        }

        private T GetOwnValue()
        {
            return (T) _nullableOwnValue;
        }

        private object _nullableOwnValue = null;

        private T _defaultValue;

        private bool _canResetToDefault = true;

        public T CalculatedValue
        {
            get
            {
                if (_nullableOwnValue == null)
                {
                    return DefaultValue;
                }

                return (T) _nullableOwnValue;
            }

            set
            {
                if (CanSetValueSetCallback != null && !CanSetValueSetCallback(value))
                {
                    return;
                }

                // For a reference type T, assigning null here clears the own value. That acts like
                // a reset to the default, but without checking CanResetToDefault.
                SetOwnValueWithoutCallback(value);

                OwnValueSetCallback?.Invoke();
            }
        }

        public object OwnValue => _nullableOwnValue;

        public T DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                _defaultValue = value;
                OnPropertyChanged(nameof(DefaultValue));
                OnPropertyChanged(nameof(CalculatedValue));
            }
        }

        public Func<T, bool> CanSetValueSetCallback { get; set; } = null;
        public Action OwnValueSetCallback { get; set; } = null;

        public void SetOwnValueWithoutCallback(object value)
        {
            // Null is always accepted and selects the default. Any other value must be a T; for
            // example, an int 5 passed to a ValueWithDefault<string> throws.
            if (value != null && !(value is T))
            {
                throw new InvalidOperationException("obj is not of type T");
            }
            _nullableOwnValue = value;
            OnPropertyChanged(nameof(OwnValue));
            OnPropertyChanged(nameof(IsDefault));
            OnPropertyChanged(nameof(CalculatedValue));
        }

        public bool IsDefault => OwnValue == null;

        public bool CanResetToDefault
        {
            get { return _canResetToDefault; }
            set
            {
                _canResetToDefault = value;
                OnPropertyChanged(nameof(CanResetToDefault));
            }
        }

        public void ResetToDefault()
        {
            if (CanResetToDefault)
            {
                SetOwnValueWithoutCallback(null);
                OwnValueSetCallback?.Invoke();
            }
        }
    }
}
