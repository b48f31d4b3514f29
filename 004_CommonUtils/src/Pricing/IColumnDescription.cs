/*
 * Describes one pricing grid column: header, bound property path, format, visibility, level and
 * alignment, of which only Alignment is settable.
 */
using System.Windows;

namespace Common.Utils.Pricing
{
    public interface IColumnDescription
    {
        string Header { get; }
        string PropertyPath { get; }
        string StringFormat { get; }
        bool ShowAsCheckbox { get; }
        bool IsHidden { get; }
        bool Hidable { get; }
        string Level { get; }
        TextAlignment Alignment { get; set; }
    }
}
