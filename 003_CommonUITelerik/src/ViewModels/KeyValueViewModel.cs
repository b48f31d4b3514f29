/*
 * Holds a key and value pair with a display Text that comes from a supplied formatter or from the
 * key's ToString. Setting Key or Value also raises a change for Text, and setting Value raises
 * ValueChanged after the property notifications, on every assignment even when the value is the
 * same. The constructor writes the fields directly, so construction raises none of these.
 */
using System;
using Common.UITelerik.Classes;
using Common.UITelerik.Interfaces;

namespace Common.UITelerik.ViewModels
{
    public class KeyValueViewModel<TKey, TValue> : ViewModelBaseExtension<IViewModelBaseExtension>
    {
        public event Action<KeyValueViewModel<TKey, TValue>> ValueChanged;

        private TKey _key;
        public TKey Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged(nameof(Key));
                OnPropertyChanged(nameof(Text));
            }
        }

        private TValue _value;
        public virtual TValue Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(Text));
                ValueChanged?.Invoke(this);
            }
        }

        private Func<TKey, TValue, string> _getTextFunc;

        public override string Text
        {
            get
            {
                if (_getTextFunc != null)
                {
                    // The formatter receives both key and value, so Text can reflect Value;
                    // without a formatter, a null key gives a null Text.
                    return _getTextFunc(_key, _value);
                }
                return _key?.ToString();
            }
        }

        public KeyValueViewModel(IViewModelBaseExtension parent, TKey key, TValue value = default(TValue), Func<TKey, TValue, string> getTextFunc = null) : 
            base(parent, null, null)
        {
            _key = key;
            _value = value;
            _getTextFunc = getTextFunc;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
