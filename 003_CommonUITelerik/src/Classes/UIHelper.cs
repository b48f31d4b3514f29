/*
 * Extension helpers for views: one turns a double click inside a Telerik grid row into a command
 * call, and one asks the user to confirm a deletion through the dialog service.
 */
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls;
using Common.UITelerik.Interfaces;
using System.Windows.Input;
using System.Windows;
using System;
using Tomers.WPF.Localization;

namespace Common.UITelerik.Classes
{
    public static class UIHelper
    {
        //Doubleclick event to trigger commands
        public static void HandleDoubleClick(this MouseButtonEventArgs e, Action<object> command)
        {
            var originalSource = e.OriginalSource as FrameworkElement;

            // Walks up from the clicked element to its enclosing GridViewRow, so double clicks on
            // headers or empty grid space do nothing. The command always receives null.
            var row = originalSource?.ParentOfType<GridViewRow>();
            if (row != null)
            {
                command.Invoke(null);
            }
        }

        //Delete Confirmation message handler
        public static bool ConfirmDelete(this IDialogService dialogService, string content)
        {
            var header = LanguageDictionary.Current.Translate<string>("Loc.SalesPro.Common.Text.ConfirmDeleteHeader", "Text", "Poiston varmistus");
            // Returns true only when the dialog's answer is Yes. Any other answer counts as a
            // refusal.
            return dialogService.ShowConfirmDialog(header, content) == Dialogs.DialogService.Result.Yes;
        }
    }
}
