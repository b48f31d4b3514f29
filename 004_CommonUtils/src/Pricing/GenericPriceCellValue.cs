/*
 * Wraps a value that lives elsewhere as an observable price cell: reads and writes go through the
 * getter and setter delegates given to the constructor. Read-only state and reset-button
 * visibility come from optional delegates that are asked again on each read. Nothing is cached, so
 * a change made outside the cell only reaches bindings after TriggerNotifyValueChanged or
 * TriggerNotifyIsReadOnlyChanged is called.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Common.Utils.Pricing
{
    public class GenericPriceCellValue<T> : Observable, IPriceCellValue<T>
    {
        public GenericPriceCellValue(Func<T> getter, Action<T> setter, Func<bool> isReadOnlyFunc = null, Func<bool> showResetToDefaultButtonFunc = null, ICommand resetToDefaultCommand = null)
        {
            _getter = getter;
            _setter = setter;
            _isReadOnlyFunc = isReadOnlyFunc;
            _showResetToDefaultButtonFunc = showResetToDefaultButtonFunc;
            ResetToDefaultCommand = resetToDefaultCommand;
        }

        public bool IsReadOnly
        {
            get
            {
                // With no delegate the cell is read-only; otherwise the delegate decides on every
                // read.
                return _isReadOnlyFunc == null || _isReadOnlyFunc();
            }
        }

        public virtual T Value
        {
            get { return _getter(); }
            set
            {
                // The setter runs before the notification, so a listener that reads Value gets the
                // new value back through the getter.
                _setter(value);
                OnPropertyChanged("Value");
            }
        }

        public ICommand ResetToDefaultCommand { get; }

        public bool ShowResetToDefaultButton
        {
            get
            {
                // No delegate means the button is hidden.
                if (_showResetToDefaultButtonFunc == null)
                    return false;
                else
                    return _showResetToDefaultButtonFunc();
            }
        }

        public double FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                _fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        /// <summary>
        /// Do not use in Value property get
        /// </summary>
        public void TriggerNotifyValueChanged()
        {
            OnPropertyChanged(nameof(Value));
        }

        public void TriggerNotifyIsReadOnlyChanged()
        {
            OnPropertyChanged(nameof(IsReadOnly));
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Starts at the system message font size.
        /// </summary>
        private double _fontSize = SystemFonts.MessageFontSize;
        readonly Func<T> _getter;
        readonly Action<T> _setter;
        readonly Func<bool> _isReadOnlyFunc;
        readonly Func<bool> _showResetToDefaultButtonFunc;
    }
}
