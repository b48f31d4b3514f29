/*
 * Asks for a new password in a dialog. SetPasswordCommand reads it from the PasswordBox passed as
 * its parameter, stores a SHA-1 hash and an encrypted copy, and closes. CancelCommand closes with
 * both values left null, so a caller can tell a cancelled prompt by Sha1EncodedPassword still
 * being null.
 */
using System.Security;
using System.Windows.Controls;
using System.Windows.Input;
using Common.UI.MVVM;
using Common.Utils;
using ZALRIRO.Common.Utils;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class PasswordPromptViewModel : ViewModelBase
    {
        private ICommand _setPasswordCommand;
        private ICommand _cancelCommand;
        private string _customDisplay;

        public string Sha1EncodedPassword { get; private set;}
        public string ProtectedPassword { get; private set;}

        public PasswordPromptViewModel() 
        {
            Sha1EncodedPassword = null;
            ProtectedPassword = null;
        }

        /// <summary>
        /// A non-null customDisplay replaces the localized default title.
        /// </summary>
        public PasswordPromptViewModel(string customDisplay): this()
        {
            _customDisplay = customDisplay;
        }

        public override string Display
        {
            get
            {
                return _customDisplay ?? LanguageDictionary.Current.Translate<string>(
                           "Loc.Sales.Settings.UserManager.SetPasswordPrompt.LabelEnterPassword", 
                           "Content",
                           "Enter a new password");
            }
        }

        public ICommand SetPasswordCommand => _setPasswordCommand 
                                              ?? (_setPasswordCommand = new RelayCommand(SetPasswordCommandExecuted, SetPasswordCommandCanExecute));

        private void SetPasswordCommandExecuted(object param)
        {
            // The parameter must be a PasswordBox; any other value makes the cast throw. The clear
            // text is read straight from the box for each derived value and is not kept in a field
            // of this view model.
            var passwordBox = (PasswordBox) param;
            Sha1EncodedPassword = SHA1Calculator.CalculateHash(passwordBox.Password);
            ProtectedPassword = StringProtector.Encrypt(passwordBox.Password);
            Close();
        }

        private bool SetPasswordCommandCanExecute(object param)
        {
            return true;
        }

        public ICommand CancelCommand => _cancelCommand 
                                        ?? (_cancelCommand = new RelayCommand(CancelCommandExecuted, CancelCommandCanExecute));

        private void CancelCommandExecuted(object param)
        {
            Close();
        }

        private  bool CancelCommandCanExecute(object param)
        {
            return true;
        }
    }
}
