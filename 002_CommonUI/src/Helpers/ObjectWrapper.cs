/*
 * Wraps an object for display in a list and captures its ToString text once at construction. Later
 * changes to the object do not alter the shown text. Equality and hashing follow the wrapped
 * value.
 */
using System.ComponentModel;
using Common.Utils;

namespace Common.UI.Helpers
{
    /// <summary>
    /// Wrapper to be used in ComboBoxes 
    /// </summary>
    public class ObjectWrapper<TObject> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public TObject Value { get; }

        private readonly string _text;

        public ObjectWrapper(TObject obj)
        {
            Value = obj;
            _text = obj?.ToString();
        }

        public override string ToString()
        {
            return _text;
        }

        public override bool Equals(object obj)
        {
            // Compares by asking the other object whether it equals the wrapped value. As a
            // result, a wrapper matches the raw value it holds.
            return obj.Equals(Value);
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : Value.GetHashCode();
        }
    }

}
