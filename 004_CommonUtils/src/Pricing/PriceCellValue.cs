/*
 * Observable price cell that keeps its value and flags in its own fields rather than behind
 * delegates. Each property setter stores the new value and then calls OnPropertyChanged with that
 * property's name, even when the value is unchanged. The two Trigger methods send the same
 * notifications without a write.
 */
using System.Windows;
using System.Windows.Input;

namespace Common.Utils.Pricing
{
    public class PriceCellValue<T> : Observable, IPriceCellValue<T>
    {
        public PriceCellValue()
        {

        }

        /// <summary>
        /// Assigns through the Value property, so construction also raises a Value notification.
        /// </summary>
        public PriceCellValue(T value) : this()
        {
            Value = value;
        }

        public bool HasValue
        {
            get
            {
                // For a non-nullable value type T this comparison is always true, so HasValue is
                // only informative for reference or nullable types such as double?.
                return Value != null;
            }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public ICommand ResetToDefaultCommand
        {
            get
            {
                return _resetToDefaultCommand;
            }
            set
            {
                _resetToDefaultCommand = value;
                OnPropertyChanged(nameof(ResetToDefaultCommand));
            }
        }

        public bool ShowResetToDefaultButton
        {
            get
            {
                return _showResetToDefaultButton;
            }
            set
            {
                _showResetToDefaultButton = value;
                OnPropertyChanged(nameof(ShowResetToDefaultButton));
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

        public T Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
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

        /// <summary>
        /// Defaults to false, so a new cell is editable until IsReadOnly is set.
        /// </summary>
        private bool _isReadOnly;
        private bool _showResetToDefaultButton;
        private ICommand _resetToDefaultCommand;
        private T _value;
        /// <summary>
        /// Starts at the system message font size, the same default as GenericPriceCellValue.
        /// </summary>
        private double _fontSize = SystemFonts.MessageFontSize;
    }
}
