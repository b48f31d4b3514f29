using Common.UI.ViewModels;
using Common.UI.Windows;
using ZALRIRO.Common.Utils;
using System;
using System.Reflection;
using System.Text;
using System.Windows;
using Tomers.WPF.Localization;

namespace Common.UI.ServiceLocator.Impl
{
    /// <summary>
    /// Implementation of IMessage.
    /// </summary>
    public class Message : IMessage
    {
        #region Constants
        /// <summary>
        /// Pack URIs into this assembly's resources; the images must stay built as resources under
        /// Images or the icons go blank.
        /// </summary>
        internal const string IconInformation = "/Common.UI;component/Images/information_256.png";
        internal const string IconError = "/Common.UI;component/Images/error_256.png";
        internal const string IconWarning = "/Common.UI;component/Images/warning_256.png";
        internal const string IconTip = "/Common.UI;component/Images/tip_256.png";
        internal const string IconQuestion = "/Common.UI;component/Images/question_256.png";
        #endregion

        #region ShowDialog
        /// <summary>
        /// Shows an information message (just <see cref="string"/> containing the message to be shown.
        /// </summary>
        public MessageWindowResult? ShowDialog(string text)
        {
            return ShowDialog(text, MessageType.Information);
        }

        /// <summary>
        /// Shows a message of given <see cref="MessageType"/> the set of predefined buttons (<see cref="CommonButtonTypes"/>).
        /// </summary>
        public MessageWindowResult? ShowDialog(string text, MessageType type)
        {
            return ShowDialog(text, type, CommonButtonTypes.Close);
        }

        /// <summary>
        /// Shows a message of given <see cref="MessageType"/> with the set of predefined buttons (<see cref="CommonButtonTypes"/>) and custom button translations.
        /// </summary>
        public MessageWindowResult? ShowDialog(string text, MessageType type, CommonButtonTypes buttons)
        {
            return ShowDialog(text, type, buttons, null);
        }

        /// <summary>
        /// Shows a message of given <see cref="MessageType"/> with the set of predefined buttons (<see cref="CommonButtonTypes"/>) and custom button translations.
        /// </summary>
        public MessageWindowResult? ShowDialog(string text, MessageType type, CommonButtonTypes buttons, ButtonTranslations translations)
        {
            // Button presets are mapped to Options flags so every overload ends in the one full
            // ShowDialog.
            Options opts = CommonButtonTypeToOptions(buttons);

            return ShowDialog(text, type, opts, string.Empty, null, null, false, translations, null);
        }

        /// <summary>
        /// Same as the overload above, but also chooses which button is the default.
        /// </summary>
        public MessageWindowResult? ShowDialog(string text, MessageType type, CommonButtonTypes buttons, ButtonTranslations translations, Options defaultButton)
        {
            Options opts = CommonButtonTypeToOptions(buttons);
            return ShowDialog(text, type, opts, string.Empty, null, null, false, translations, defaultButton);
        }

        /// <summary>
        /// Unknown preset values fall back to a single Close button rather than throwing.
        /// </summary>
        private static Options CommonButtonTypeToOptions(CommonButtonTypes buttons)
        {
            switch (buttons)
            {
                case CommonButtonTypes.YesNo:
                    return Options.Yes | Options.No;
                case CommonButtonTypes.YesNoCancel:
                    return Options.Yes | Options.No | Options.Cancel;
                case CommonButtonTypes.OKCancel:
                    return Options.Yes | Options.Cancel;
                case CommonButtonTypes.Close:
                    return Options.Close;
                default:
                    return Options.Close;
            }
        }

        /// <summary>
        /// Returns visible image for a specified message icon type.
        /// </summary>
        /// <param name="type"><see cref="MessageType"/> used by the message.</param>
        /// <returns>URI string to a visible image.</returns>
        private string MessageTypeToIconUri(MessageType type)
        {
            // Unknown message types get the information icon, matching the information header
            // chosen later.
            switch (type)
            {
                case MessageType.Error: return IconError;
                case MessageType.Information: return IconInformation;
                case MessageType.Question: return IconQuestion;
                case MessageType.Tip: return IconTip;
                case MessageType.Warning: return IconWarning;

                default: return IconInformation;
            }
        }
        #endregion

        #region Exceptions
        /// <summary>
        /// Converts an <see cref="Exception"/> to string with the same format as it would be returned by the <see cref="object.ToString"/> method..
        /// </summary>
        /// <param name="ex">The <see cref="Exception"/> instance.</param>
        /// <param name="includeMessage">Indicates if the message should be included in the string. This is useful to prevent message duplicates.</param>
        /// <returns>Exception message with source, target and stack},</returns>
        private string ExceptionToString(Exception ex, bool includeMessage)
        {
            // Builds a readable report; the message line is left out when the caller already shows
            // ex.Message as the dialog text.
            StringBuilder sb = new StringBuilder();

            if (includeMessage)
            {
                sb.AppendLine("EXCEPTION");
                sb.AppendLine("MESSAGE: " + ex.Message);
            }
            sb.AppendLine("SOURCE: " + ex.Source);
            if (ex.TargetSite != null)
                sb.AppendLine("TARGET: " + ex.TargetSite.ToString());
            sb.AppendLine("STACK: " + ex.StackTrace);

            // Add ReflectionTypeLoadException loader exceptions as they are otherwise unable to get, because
            // ReflectionTypeLoadException.Message just says "Unable to load one or more of the requested types.".
            ReflectionTypeLoadException reTyLoEx = ex as ReflectionTypeLoadException;
            // LoaderExceptions can hold null entries; a null entry would throw when passed to the
            // recursive call.
            if (reTyLoEx != null && reTyLoEx.LoaderExceptions != null)
            {
                sb.AppendLine("LOADEXCEPTIONS");
                // Each loader exception is written with its own message, and its inner chain,
                // through recursion.
                foreach (Exception subEx in reTyLoEx.LoaderExceptions)
                    if (subEx != null)
                        sb.AppendLine(ExceptionToString(subEx, true));
            }

            // Inner exceptions are walked in a loop, not by recursion, so their loader exceptions
            // are not expanded.
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                sb.AppendLine("INNEREXCEPTION");
                sb.AppendLine("MESSAGE: " + inner.Message);
                sb.AppendLine("SOURCE: " + inner.Source);
                if (inner.TargetSite != null)
                    sb.AppendLine("TARGET: " + inner.TargetSite.ToString());
                sb.AppendLine("STACK: " + inner.StackTrace);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Displays an error message with the specified buttons
        /// </summary>
        /// <param name="text">Message text</param>
        /// <param name="type">Message type (error, tip, information...)</param>
        /// <param name="buttons">Buttons (OK, Yes, No...)</param>
        /// <returns>Message result</returns>
        public MessageWindowResult? ShowDialog(string text, MessageType type, Options buttons)
        {
            if (buttons == Options.YESNOCANCELDEFAULTNO)
                return ShowDialog(text, type, Options.Yes | Options.No | Options.Cancel, string.Empty, defaultButton: Options.No);
            return ShowDialog(text, type, buttons, string.Empty);
        }
        /// <summary>
        /// Displays an error message with the specified exception
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <returns>Message result</returns>
        public MessageWindowResult? ShowDialog(Exception ex)
        {
            // The message is the dialog text here, so it is left out of the details to avoid
            // showing it twice.
            return ShowDialog(ex.Message, MessageType.Error, Options.Close, ExceptionToString(ex, false), detailsVisible: true);
        }
        /// <summary>
        /// Displays an error message with the specified exception
        /// </summary>
        /// <param name="text">Message text</param>
        /// <param name="ex">Exception</param>
        /// <returns>Message result</returns>
        public MessageWindowResult? ShowDialog(string text, Exception ex)
        {
            // The caller's text replaces the exception message, so the message is kept in the
            // details.
            return ShowDialog(text, MessageType.Error, Options.Close, ExceptionToString(ex, true), detailsVisible: true);
        }
        /// <summary>
        /// Displays a message with a close button and the specified window size
        /// </summary>
        /// <param name="text">Message text</param>
        /// <param name="type">Message type (error, tip, information...)</param>
        /// <param name="width">Window width</param>
        /// <param name="height">Window height</param>
        /// <returns>Message result</returns>
        public MessageWindowResult? ShowDialog(string text, MessageType type, int? width = null, int? height = null)
        {
            // With an empty details string, nothing shows in the details area.
            return ShowDialog(text, type, Options.Close, string.Empty, width, height);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Displays an error message with the specified buttons and details
        /// </summary>
        /// <param name="text">Message text</param>
        /// <param name="type">Message type (error, tip, information...)</param>
        /// <param name="buttons">Buttons (OK, Yes, No...)</param>
        /// <param name="details">Details (it is only visible if DetailsVisible is true)</param>
        /// <param name="width">Window width</param>
        /// <param name="height">Window height</param>
        /// <param name="detailsVisible">
        /// Indicates if the details are shown or not
        /// (always ignored when type == Error since details are always showed with errors)
        /// </param>
        /// <returns>Message result</returns>
        public MessageWindowResult? ShowDialog(string text, MessageType type, Options buttons, string details, int? width = null, int? height = null, bool detailsVisible = false, ButtonTranslations translations = null, Options? defaultButton = null)
        {
            // Errors always allow details; detailsVisible only decides for other types.
            bool detailsAreVisible = type == MessageType.Error || detailsVisible;
            // Prepare ViewModel.
            MessageViewModel vm = new MessageViewModel(buttons, translations, detailsAreVisible, defaultButton);
            vm.Content = text;
            vm.Details = details;
            // The raw flag, not detailsAreVisible, sets the initial expanded state, so an error
            // opened without detailsVisible starts collapsed but can be expanded.
            vm.IsDetailsVisible = detailsVisible;
            vm.IconUri = MessageTypeToIconUri(type);

            // Set header (dialog title).
            switch (type)
            {
                // Each header falls back to the English word when the language dictionary has no
                // entry for the key.
                case MessageType.Tip: vm.Header = LanguageDictionary.Current.Translate<string>("Loc.Common.MessageType.Tip", "Text", "Tip"); break;
                case MessageType.Information: vm.Header = LanguageDictionary.Current.Translate<string>("Loc.Common.MessageType.Information", "Text", "Information"); break;
                case MessageType.Warning: vm.Header = LanguageDictionary.Current.Translate<string>("Loc.Common.MessageType.Warning", "Text", "Warning"); break;
                case MessageType.Error: vm.Header = LanguageDictionary.Current.Translate<string>("Loc.Common.MessageType.Error", "Text", "Error"); break;
                case MessageType.Question: vm.Header = LanguageDictionary.Current.Translate<string>("Loc.Common.MessageType.Question", "Text", "Question"); break;

                // The 420 default width below applies when no width is given; height left null
                // lets the window size itself.
                default: vm.Header = LanguageDictionary.Current.Translate<string>("Loc.Common.MessageType.Information", "Text", "Information"); break;
            }

            // Open new modal window to show the message.
            Services.Get<IDialog>().ShowDialog(vm, width: width ?? 420, height: height, rememberWindowBounds: false);

            // Show the message window, return its result.
            return vm.Result;
        }
        #endregion
    }
}
