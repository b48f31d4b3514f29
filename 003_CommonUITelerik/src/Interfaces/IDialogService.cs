namespace Common.UITelerik.Interfaces
{
    using System;
    using Microsoft.Win32;

    /// <summary>
    /// The Dialog Service wrapper interface.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Shows a confirmation dialog.
        /// </summary>
        /// <param name="header">The heade for the modal dialog (if any).</param>
        /// <param name="content">The content for the modal dialog (if any).</param>
        /// <param name="leftButtonContent">The left button content for the modal dialog (if any).</param>
        /// <param name="rightButtonContent">The right button content for the modal dialog (if any).</param>
        /// <param name="rightButtonFocused"> Determines if the right button should be focused first </param>
        /// <returns>The Result for the dialog box.</returns>
        Common.UITelerik.Dialogs.DialogService.Result ShowConfirmDialog(
            string header,
            string content,
            string leftButtonContent = null,
            string rightButtonContent = null,
            bool rightButtonFocused = false);

        /// <summary>
        /// Shows an error dialog.
        /// </summary>
        /// <param name="content">The content for the modal dialog (if any).</param>
        void ShowErrorDialog(string content);

        /// <summary>
        /// Shows an error dialog based on an exception.
        /// </summary>
        /// <param name="ex">The exception.</param>
        void ShowErrorDialog(Exception ex);

        /// <summary>
        /// Shows an alert dialog.
        /// </summary>
        /// <param name="content">The content for the modal dialog (if any).</param>
        void ShowAlertDialog(string content);

        /// <summary>
        /// Shows an open file dialog.
        /// </summary>
        /// <returns>The Results of the Open File Dialog.</returns>
        string ShowOpenFileDialog(Func<OpenFileDialog> ofd);

        /// <summary>
        /// Shows an correct error dialog.
        /// </summary>
        /// <param name="releaseContent">The release content for the modal dialog.</param>
        /// <param name="debugContent">The debug content for the modal dialog.</param>
        void ShowCorrectErrorDialog(string debugContent, string releaseContent);

        /// <summary>
        /// Shows an save file dialog.
        /// </summary>
        /// <returns>The Results of the Save File Dialog.</returns>
        string ShowSaveFileDialog(Func<SaveFileDialog> sfd);

        /// <summary>
        /// Shows an modal dialog.
        /// </summary>
        /// <returns>The Results of the Modal dialog.</returns>
        bool? ShowModalDialog(object vm, string header, double? width, double? height);

        /// <summary>
        /// Shows an modal dialog.
        /// </summary>
        /// <returns>The Results of the Modal dialog.</returns>
        bool? ShowModalRibbonDialog(object vm, double? initialWidth, double? initialHeight);

        /// <summary>
        /// Shows a prompt dialog.
        /// </summary>
        /// <param name="question">The question for the prompt dialog (if any).</param>
        /// <param name="defaultText">The default text for the prompt dialog (if any).</param>
        /// <returns>The Result for the dialog box.</returns>
        string ShowPromptDialog(string question, string defaultText = null);
    }
}
