/*
 * Backs a dialog that asks for a new password and keeps only the hash computed by SHA1Calculator.
 * SetPasswordCommand expects the PasswordBox itself as its command parameter, hashes its Password
 * and calls Close. CancelCommand calls Close without touching the hash, so Sha1EncodedPassword
 * stays null after a cancel.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using Tomers.WPF.Localization;

namespace Common.UI.ViewModels
{
    public class PasswordPromptViewModel : ViewModelBase
    {
        private ICommand _setPasswordCommand;
        private ICommand _cancelCommand;

        public string Sha1EncodedPassword { get; private set; }

        public PasswordPromptViewModel()
        {
            Sha1EncodedPassword = null;
        }

        public override string Display => LanguageDictionary.Current.Translate<string>("Loc.Common.PasswordPrompt.EnterPassword", "Content", "Enter a new password");

        /// <summary>
        /// SetPasswordCommand
        /// </summary>
        public ICommand SetPasswordCommand => _setPasswordCommand ?? (_setPasswordCommand = new RelayCommand(SetPasswordCommandExecuted, SetPasswordCommandCanExecute));

        private void SetPasswordCommandExecuted(object param)
        {
            // The view must pass the control, not its text, as the parameter; a parameter of
            // another type makes this cast throw.
            var passwordBox = (PasswordBox) param;
            Sha1EncodedPassword = SHA1Calculator.CalculateHash(passwordBox.Password);
            Close();
        }

        private bool SetPasswordCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// CancelCommand
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelCommandExecuted, CancelCommandCanExecute));
        private void CancelCommandExecuted(object param)
        {
            Close();
        }

        private bool CancelCommandCanExecute(object param)
        {
            return true;
        }
    }
}
