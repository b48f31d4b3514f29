/*
 * Drives the login step: DoLogin first tries the credentials stored by the remember-me feature
 * through the login service, and opens a modal WindowLogin bound to this view model only when
 * those fail. In the dialog, LoginCommand receives the PasswordBox as its parameter and asks the
 * service to log in. On success it either stores the user name with the encrypted password or
 * clears any stored info, then calls Close and sets LoginSuccessful. DoLogin reads that flag after
 * the dialog returns, so the flag is how the outcome reaches the caller. A failed attempt does not
 * close anything and shows a translated message through Error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common.UI.MVVM;
using Common.Utils;
using NormeRa.UserManagement;
using NormeRa.Views;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        private readonly ILoginService _loginService;

        /// <summary>
        /// The service is required: a null one throws at construction rather than at the first
        /// login attempt.
        /// </summary>
        public LoginViewModel(ILoginService loginService)
        {
            if (loginService == null)
            {
                throw new ArgumentNullException("loginService");
            }
            _loginService = loginService;

            LoginSuccessful = false;
        }

        #region Public properties

        public override string Display
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.LoginWindow.LoginTitle", "Title", "Login"); }
        }

        string _userName = string.Empty;
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;

                OnPropertyChanged("UserName");
            }
        }

        bool _rememberMe;

        public bool RememberMe
        {
            get { return _rememberMe; }
            set
            {
                _rememberMe = value;

                OnPropertyChanged("RememberMe");
            }
        }

        public string LogoImagePath
        {
            get { return _logoImagePath; }
            set
            {
                _logoImagePath = value;
                
                OnPropertyChanged("LogoImagePath");
            }
        }
        
        string _logoImagePath = string.Empty;

        #region Error

        string _error = string.Empty;

        /// <summary>
        /// Error is read-only to bindings; SetError is the way to change it, so that the change
        /// notification is raised along with the new text.
        /// </summary>
        public override string Error
        {
            get { return _error; }
        }

        internal void SetError(string value)
        {
            _error = value;

            OnPropertyChanged("Error");
        }

        #endregion //Error

        #endregion //Public properties

        #region Commands

        ICommand _loginCommand;

        public ICommand LoginCommand
        {
            get
            {
                return _loginCommand ?? (_loginCommand = new RelayCommand(LoginCommandExecuted, LoginCommandCanExecute));
            }
        }

        /// <summary>
        /// The parameter is expected to be the view's PasswordBox, whose Password is read here
        /// rather than bound, and the same text is reused for the remember-me record.
        /// </summary>
        private void LoginCommandExecuted(object param)
        {
            var password = param as PasswordBox;
            var user = _loginService.Login(UserName, password.Password);

            if (user != null)
            {
                // Remember-me state is refreshed on every successful login: when checked, the name
                // and encrypted password are stored; when unchecked, any earlier stored info is
                // removed.
                if (RememberMe)
                {
                    RememberLoggedInUser(password.Password);
                }
                else
                {
                   _loginService.ForgetRememberMeLoginInfo();
                }

                Close();

                LoginSuccessful = true;
            }
            else
            {
                SetError(LanguageDictionary.Current.Translate<string>("Loc.Sales.LoginFailed", "Text", "Login failed"));
            }
        }
        
        protected bool LoginSuccessful
        {
            get;
            set;
        }

        private bool LoginCommandCanExecute(object param)
        {
            return true;
        }

        ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelCommandExecuted, CancelCommandCanExecute));
            }
        }

        private void CancelCommandExecuted(object param)
        {
            Close();
        }

        private bool CancelCommandCanExecute(object param)
        {
            return true;
        }

        #endregion //Commands
        
        /// <summary>
        /// Fills UserName and RememberMe from the stored info, then tries a silent login with the
        /// stored second value; a blank stored name leaves RememberMe unchecked and LoginSuccessful
        /// false without calling Login.
        /// </summary>
        private void LoadRememberMeInformation()
        {
            var userPass = _loginService.GetRememberMeLoginInfo();

            UserName = userPass.Item1;

            RememberMe = !string.IsNullOrWhiteSpace(UserName);

            if (!string.IsNullOrWhiteSpace(UserName) && _loginService.Login(UserName, userPass.Item2) != null)
            {
                LoginSuccessful = true;
            }
            else
            {
                LoginSuccessful = false;
            }
        }

        /// <summary>
        /// Requires the service to hold a logged-in user, so it is called only after Login returned
        /// a user; the stored name comes from that user, not from the typed UserName.
        /// </summary>
        private void RememberLoggedInUser(string password)
        {
            if (_loginService.LoggedInUser == null)
            {
                throw new InvalidOperationException("There is no logged in user!");
            }

            _loginService.SetRememberMeLoginInfo(_loginService.LoggedInUser.Username, StringProtector.Encrypt(password));
        }

        /// <summary>
        /// Returns true when the remembered credentials work, without showing any window; otherwise
        /// it blocks on the modal dialog and returns what LoginSuccessful holds after it closes,
        /// which is false after a cancel or a close without a successful login.
        /// </summary>
        public bool DoLogin()
        {
            LoadRememberMeInformation();

            if (LoginSuccessful)
            {
                return true;
            }

            var w = new WindowLogin(this);
            w.ShowDialog();

            if (LoginSuccessful)
            {
                return true;
            }

            LoginSuccessful = false;

            return LoginSuccessful;
        }
    }
}
