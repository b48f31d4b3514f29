/*
 * Declares login and logout, the current user, and storing, reading and clearing a remembered
 * username and password pair.
 */
using System;

namespace NormeRa.UserManagement
{
    public interface ILoginService
    {
        IUser Login(string username, string password);
        void Logout();
        IUser LoggedInUser { get; }
        Tuple<string, string> GetRememberMeLoginInfo();
        void SetRememberMeLoginInfo(string username, string password);
        void ForgetRememberMeLoginInfo();
    }
}
