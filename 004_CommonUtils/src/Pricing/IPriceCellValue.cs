/*
 * Models a price cell that raises change notifications and reports whether it is read-only. The
 * generic form adds a typed value, a reset command and explicit notify triggers.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Common.Utils.Pricing
{
    public interface IPriceCellValue : INotifyPropertyChanged
    {
        bool IsReadOnly { get; }
        void TriggerNotifyIsReadOnlyChanged();
        double FontSize { get; set; }
    }

    public interface IPriceCellValue<T> : IPriceCellValue
    {
        T Value { get; set; }
        void TriggerNotifyValueChanged();
        ICommand ResetToDefaultCommand { get; }
        bool ShowResetToDefaultButton { get; }
    }
}
