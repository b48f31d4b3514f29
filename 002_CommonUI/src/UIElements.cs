/*
 * Declares shared UI contracts with no behaviour: interfaces for data-grid rows and column
 * generators, tree items, command providers and message listeners. It also has service interfaces
 * for dialogs, file choosing, message boxes, object selection and postal lookup, and enums for
 * scroll synchronization, header visibility and message windows. Several enums give extra names to
 * existing values, so one number can stand for more than one name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Common.UI.Collections;
using Common.UI.Helpers;
using Common.UI.MVVM;
using Common.UI.PriceEditor;
using Common.UI.ServiceLocator;
using Common.UI.Windows;

namespace Common.UI
{
    public interface IDataGridRow
    {
    bool IsReadOnly { get; set; }

}
    /// <summary>
    /// Flags: HorizontalAndVertical equals Horizontal | Vertical, and Disabled is 0, so
    /// HasFlag(Disabled) is true for every value; test bits with &amp; instead.
    /// </summary>
    [global::System.Flags]
    public enum SynchronizedScrollViewerMode
    {
    Horizontal = 1,
    Vertical = 2,
    HorizontalAndVertical = 3,
    Disabled = 0,
    }
}
namespace Common.UI.Helpers
{
    public interface IDataGridColumn
{
    /// <summary>
    /// IsGeneratorFor answers for a given column, while GenerateColumn builds a new one for the
    /// given grid.
    /// </summary>
    bool IsGeneratorFor(System.Windows.Controls.DataGridColumn column);
    System.Windows.Controls.DataGridColumn GenerateColumn(System.Windows.Controls.DataGrid dataGrid);
}
    public interface ITreeCollectionItem : global::System.ComponentModel.INotifyPropertyChanged
{
    bool IsExpanded { get; set; }
    int Level { get; set; }
    global::Common.UI.Helpers.ITreeCollectionItem ParentItem { get; set; }
    global::System.Collections.Generic.IEnumerable<global::Common.UI.Helpers.ITreeCollectionItem> Children { get; }
    bool HasChildren { get; }
    void RefreshChildren();
}
    /// <summary>
    /// ParentItem and Children are redeclared with TItem types and hide the non-generic ones, so an
    /// implementer must supply both sets, at least one of them by explicit interface
    /// implementation.
    /// </summary>
    public interface ITreeCollectionItem<TItem> : global::System.ComponentModel.INotifyPropertyChanged, Common.UI.Helpers.ITreeCollectionItem
        where TItem : global::Common.UI.Helpers.ITreeCollectionItem
{
    TItem ParentItem { get; set; }
    global::System.Collections.Generic.IEnumerable<TItem> Children { get; }
}
}
namespace Common.UI.MVVM
{
    /// <summary>
    /// Both command lists are observable collections, so subscribers see additions and removals.
    /// </summary>
    public interface ICommandProvider
{
    Common.UI.Collections.ObservableCollectionEx<System.Windows.Input.ICommand> ContextMenuCommands { get; }
    Common.UI.Collections.ObservableCollectionEx<System.Windows.Input.ICommand> ToolbarCommands { get; }
}
    public interface IGlobalCommandProvider
{
    global::System.Collections.Generic.IEnumerable<Common.UI.MVVM.RelayCommand> GlobalCommands { get; }
}
    public interface IListener
{
    object ReceiveMessage(Common.UI.MVVM.Message message, object param);
}
}
namespace Common.UI.PriceEditor
{
    /// <summary>
    /// Unlike WPF's DataGridHeadersVisibility (None 0, Column 1, Row 2, All 3), these numbers are
    /// not flags and All is 0, the default, so convert between the two by name, not by cast.
    /// </summary>
    public enum HeadersVisibility
{
    All = 0,
    None = 1,
    Column = 2,
    Row = 3,
    }
}
namespace Common.UI.ServiceLocator
{
    public interface IDialog
{
    /// <summary>
    /// Callbacks receive the nullable dialog result and the view model, and closingCallback also
    /// gets CancelEventArgs.
    /// </summary>
    void ShowDialog(string title, object content, global::System.Action<global::System.Nullable<bool>, Common.UI.MVVM.ViewModelBase> callback = default, global::System.Nullable<int> width = default, global::System.Nullable<int> height = default, global::System.Action<global::System.Nullable<bool>, Common.UI.MVVM.ViewModelBase, global::System.ComponentModel.CancelEventArgs> closingCallback = default);
    /// <summary>
    /// Unlike ShowDialog, callback here has no default and must be passed.
    /// </summary>
    void Show(string title, object content, global::System.Action<global::System.Nullable<bool>, Common.UI.MVVM.ViewModelBase> callback, global::System.Nullable<int> width = default, global::System.Nullable<int> height = default, global::System.Action<global::System.Nullable<bool>, Common.UI.MVVM.ViewModelBase, global::System.ComponentModel.CancelEventArgs> closingCallback = default);
    void ShowDialog<TViewModel>(TViewModel viewModel, global::System.Action<global::System.Nullable<bool>, TViewModel> callback = default, global::System.Nullable<int> width = default, global::System.Nullable<int> height = default, bool canResize = true, bool rememberWindowBounds = true, global::System.Action<global::System.Nullable<bool>, TViewModel, global::System.ComponentModel.CancelEventArgs> closingCallback = default) where TViewModel : Common.UI.MVVM.ViewModelBase;
    /// <summary>
    /// Width, height and the two flags come before callback here, the reverse of
    /// ShowDialog&lt;TViewModel&gt;, so positional arguments do not carry over between the two.
    /// </summary>
    void Show<TViewModel>(TViewModel viewModel, global::System.Nullable<int> width = default, global::System.Nullable<int> height = default, bool canResize = true, bool rememberWindowBounds = true, global::System.Action<global::System.Nullable<bool>, TViewModel> callback = default, global::System.Action<global::System.Nullable<bool>, TViewModel, global::System.ComponentModel.CancelEventArgs> closingCallback = default) where TViewModel : Common.UI.MVVM.ViewModelBase;
    void ShowDialog(Common.UI.MVVM.ViewModelBase viewModel, global::System.Nullable<int> width, global::System.Nullable<int> height = default);
    string ShowPromptDialog(string question, string defaultText = "");
}
    public interface IFileChooser
{
    /// <summary>
    /// ChooseFile may be called without a filter, while SaveAs requires one.
    /// </summary>
    string ChooseFile(string filter = default);
    string SaveAs(string filter);
    string ChooseFolder();
}
    public interface IMessage
{
    global::System.Nullable<Common.UI.Windows.MessageWindowResult> ShowDialog(string text);
    /// <summary>
    /// With two arguments, ShowDialog(text, type) is chosen over the overload with optional width
    /// and height, because C# prefers the candidate with no omitted optional parameters.
    /// </summary>
    global::System.Nullable<Common.UI.Windows.MessageWindowResult> ShowDialog(string text, Common.UI.Windows.MessageType icon);
    global::System.Nullable<Common.UI.Windows.MessageWindowResult> ShowDialog(string text, Common.UI.Windows.MessageType type, global::System.Nullable<int> width = default, global::System.Nullable<int> height = default);
    global::System.Nullable<Common.UI.Windows.MessageWindowResult> ShowDialog(string text, Common.UI.Windows.MessageType type, Common.UI.Windows.Options buttons);
    global::System.Nullable<Common.UI.Windows.MessageWindowResult> ShowDialog(string text, Common.UI.Windows.MessageType type, Common.UI.Windows.CommonButtonTypes buttons);
    global::System.Nullable<Common.UI.Windows.MessageWindowResult> ShowDialog(string text, Common.UI.Windows.MessageType type, Common.UI.Windows.CommonButtonTypes buttons, Common.UI.Windows.ButtonTranslations translations);
    global::System.Nullable<Common.UI.Windows.MessageWindowResult> ShowDialog(string text, Common.UI.Windows.MessageType type, Common.UI.Windows.CommonButtonTypes buttons, Common.UI.Windows.ButtonTranslations translations, Common.UI.Windows.Options defaultButton);
    global::System.Nullable<Common.UI.Windows.MessageWindowResult> ShowDialog(System.Exception ex);
    global::System.Nullable<Common.UI.Windows.MessageWindowResult> ShowDialog(string text, System.Exception ex);
}
    public interface IObjectSelector
{
    global::System.Collections.Generic.List<TItem> Show<TItem>(global::System.Collections.Generic.IEnumerable<TItem> collection, string[] columns, string[] columnNames = default, bool readOnly = false, bool allowMultipleSelection = false, string header = default, string message = default, FilteringDataGrid.FilterType[] checkboxFilters = default);
    /// <summary>
    /// TItem : TReturn lets the selection come back typed as a base type, while the Type-based
    /// overloads return untyped objects.
    /// </summary>
    global::System.Collections.Generic.List<TReturn> Show<TReturn, TItem>(global::System.Collections.Generic.IEnumerable<TItem> collection, string[] columns, string[] columnNames = default, bool readOnly = false, bool allowMultipleSelection = false, string header = default, string message = default, FilteringDataGrid.FilterType[] checkboxFilters = default)
        where TItem : TReturn;
    global::System.Collections.Generic.List<object> Show(global::System.Type type, global::System.Collections.IEnumerable collection, string[] columns, string[] columnNames = default, bool readOnly = false, bool allowMultipleSelection = false, string header = default, string message = default, FilteringDataGrid.FilterType[] checkboxFilters = default, bool canUserResize = false);
    global::System.Collections.Generic.List<object> Show(global::System.Type type, global::System.Collections.IEnumerable collection, global::System.Collections.Generic.IEnumerable<Common.UI.Helpers.DataGridColumnViewModel> columns, bool readOnly = false, bool allowMultipleSelection = false, string header = default, string message = default, bool canUserResize = false);
}
    public interface IPostalService
{
    global::System.Threading.Tasks.Task<bool> Init(string url);
    string TryGetCity(string postalCode);
}
}
namespace Common.UI.Windows
{
    /// <summary>
    /// Aliases share values, so Enum.ToString or GetName may return either name for 0 or 1, and a
    /// switch cannot list both Close and OK as cases.
    /// </summary>
    public enum CommonButtonTypes
{
    Close = 0,
    YesNo = 1,
    YesNoCancel = 2,
    /// <summary>
    /// Yes and Cancel; Yes answers OK (MessageWindowResult.OK).
    /// </summary>
    OKCancel = 3,
    // Names callers use for the presets above.
    CloseButton = Close,
    /// <summary>
    /// OK is 0, the single close preset, not OKCancel (3).
    /// </summary>
    OK = Close,
    YesNoButtons = YesNo,
    }
    /// <summary>
    /// Aliases carry no extra meaning: AlertYesNo is just Warning and sets no buttons, which
    /// IMessage takes as a separate argument.
    /// </summary>
    public enum MessageType
{
    Tip = 0,
    Information = 1,
    Warning = 2,
    Error = 3,
    Question = 4,
    // Names callers use for the types above.
    Alert = Warning,
    AlertYesNo = Warning,
    Critical = Error,
    Info = Information,
    Inform = Information,
    InfoQuestion = Question,
    Query = Question,
    }
    public enum MessageWindowResult
{
    /// <summary>
    /// Yes is 0, so it is the default value and cannot be told apart from OK.
    /// </summary>
    Yes = 0,
    No = 1,
    YesToAll = 2,
    NoToAll = 3,
    Cancel = 4,
    Close = 5,
    /// <summary>
    /// The answer of the first button of CommonButtonTypes.OKCancel.
    /// </summary>
    OK = Yes,
    }
    [global::System.Flags]
    public enum Options
    {
    /// <summary>
    /// Button bits are powers of two and combine with |. These numbers differ from
    /// MessageWindowResult (Yes is 1 here, 0 there), so convert by name.
    /// </summary>
    Yes = 1,
    No = 2,
    YesToAll = 4,
    NoToAll = 8,
    Cancel = 16,
    Close = 32,
    /// <summary>
    /// Yes, No and Cancel with No as the default button (bit 64 marks the default).
    /// </summary>
    YESNOCANCELDEFAULTNO = Yes | No | Cancel | 64,
    }
}
