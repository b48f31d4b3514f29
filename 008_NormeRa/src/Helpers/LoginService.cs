/*
 * Signs a user in against the sales database, refuses an account that still shows recent activity,
 * and keeps the signed-in account marked active with a repeating timer. A successful Login stamps
 * LastActivity and starts a timer whose ticks stamp it again through their own data context.
 * Logout backdates LastActivity so the account can sign in again at once, and clears the user,
 * after which pending ticks do nothing. The remember-me methods keep a user name and password in
 * application settings.
 */
using System;
using System.Linq;
using System.Timers;
using Common.UI;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using System.Threading.Tasks;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.Properties;
using NormeRa.UserManagement;
using Common.Utils;
using Tomers.WPF.Localization;
using User = NormeRa.PelviVan.Data.User;
using NormeRa.Licencing;

namespace NormeRa.Helpers
{
    public class LoginService : ILoginService
    {
        private const int TouchInterval = 30000;
        /// <summary>
        /// An account stamped within the last 70 seconds counts as in use; with a 30-second touch
        /// period, that allows for two missed ticks.
        /// </summary>
        private const int Timeout = 70000;

        private User _loggedInUser;
        private Timer _touchTimer;

        public LoginService()
        {
        }

        public IUser Login(string username, string password)
        {
            var passwordHash = SHA1Calculator.CalculateHash(password);

            using (var salesContext = Services.Get<ISalesDataContext>())
            {
                // Deactivated accounts are excluded, and the row must match both the user name and
                // the stored hash; SingleOrDefault throws if more than one row matches.
                var user = salesContext.GetQuery<User>().Include("UserGroup.Privileges").Where(o => !o.IsDeactivated).SingleOrDefault(o => o.Username == username && o.PasswordHash == passwordHash);

                if (user != null)
                {
                    // Example: LastActivity 40 seconds ago gives 40000 < 70000, so the login is
                    // refused with a message and null is returned.
                    if ((DateTime.Now - user.LastActivity).TotalMilliseconds < Timeout)
                    {
                        var alreadyInUseMsg = LanguageDictionary.Current.Translate<String>("Loc.Sales.LoginService.UserAlreadyLoggedIn", "Text", "This user is already logged in");
                        Services.Get<IMessage>().ShowDialog(alreadyInUseMsg);
                        return null;
                    }
                }
                // Assigned even when nothing matched, so a failed login clears any previous user
                // and TouchUser returns at once.
                _loggedInUser = user;

                TouchUser(salesContext);

                if (_loggedInUser != null)
                {
                    DataGridEx.UiSettingsScope = @"USER_{0}".FormatEx(_loggedInUser.Id);

                    if (_touchTimer != null)
                        UnwireTouchTimer();

                    CreateTouchTimer();
                }

                return user;
            }
        }

        private void CreateTouchTimer()
        {
            _touchTimer = new Timer(TouchInterval);
            _touchTimer.Elapsed += TouchTimer_Elapsed;
            _touchTimer.Start();
        }

        private void UnwireTouchTimer()
        {
            if (_touchTimer != null)
                _touchTimer.Elapsed -= TouchTimer_Elapsed;
        }

        private void TouchTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so each tick opens and disposes its own data
            // context.
            using (var salesContext = Services.Get<ISalesDataContext>())
            {
                TouchUser(salesContext);               
            }
        }

        private void TouchUser(ISalesDataContext context)
        {
            if (_loggedInUser == null)
                return;

            try
            {
                context.GetQuery<User>().Single(u => u.Id == _loggedInUser.Id).LastActivity = DateTime.Now;
            }
            catch (AccessViolationException)
            {
                // On these errors nothing is saved now; OnTouchExceptions retries one second later
                // on a background task, using the same context.
                OnTouchExceptions(context);
                return;
            }
            catch (System.Data.Entity.Core.EntityException)
            {
                OnTouchExceptions(context);
                return;
            }
           
            context.SaveChangesSilent();
        }

        private void OnTouchExceptions(ISalesDataContext context)
        {
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(1000);
                TouchUser(context);
            });
        }
       
        public void Logout()
        {
            using (var salesContext = Services.Get<ISalesDataContext>())
            {
                // Backdates by 600000 ms (10 minutes), far past the 70-second Timeout, so the next
                // Login for this account is not refused as already logged in.
                salesContext.GetQuery<User>().SingleOrDefault(u => u.Id == _loggedInUser.Id).LastActivity =  DateTime.Now - TimeSpan.FromMilliseconds(600000);
                salesContext.SaveChanges();

                _loggedInUser = null;

                Messenger.Send(PublicMessages.UserLoggedOutMessage);
            }
        }

        public IUser LoggedInUser
        {
            get { return _loggedInUser; }
        }

        // Remember me functionality

        public Tuple<String, String> GetRememberMeLoginInfo()
        {
            try
            {
                // Any exception, such as a failing decrypt, yields a pair of nulls.
                return new Tuple<String, String>(Properties.Settings.Default.RememberUsername, StringProtector.Decrypt(Properties.Settings.Default.RememberPassword));
            }
            catch (Exception)
            {
                return new Tuple<string, string>(null, null);
            }
            

        }

        public void SetRememberMeLoginInfo(String username, String password)
        {
            // Stores both values as given; GetRememberMeLoginInfo decrypts the password value when
            // reading it back.
            Properties.Settings.Default.RememberUsername = username;
            Properties.Settings.Default.RememberPassword = password;
            Properties.Settings.Default.Save();
        }

        public void ForgetRememberMeLoginInfo()
        {
            Properties.Settings.Default.RememberUsername = String.Empty;
            Properties.Settings.Default.RememberPassword = String.Empty;
            Properties.Settings.Default.Save();
        }
        
    }
}
