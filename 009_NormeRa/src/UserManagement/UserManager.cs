/*
 * Creates, lists and deletes users and user groups through one data context. The create and delete
 * methods only stage changes on the context. Nothing is written until Commit calls SaveChanges, so
 * several operations can be committed together. Deleting a user who owns transactions first asks,
 * through the supplied message and selector services, for a new owner, and stops if none is
 * chosen. The user's dependent rows are then removed explicitly before the user.
 */
using System;
using System.Collections.Generic;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data;
using System.Linq;
using Common.UI.ServiceLocator;
using Common.UI.Windows;
using Tomers.WPF.Localization;

namespace NormeRa.UserManagement
{

    public class UserManager : IUserManager
    {
        private readonly ISalesDataContext _context;

        public UserManager(ISalesDataContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            _context = context;
        }

        public IUser CreateUser(string username, string password)
        {
            if (username == null) throw new ArgumentNullException("username");
            if (password == null) throw new ArgumentNullException("password");

            // Only the hash from SHA1Calculator is put on the user. The plain password is not
            // kept.
            var u = User.CreateUser();
            // Each call gets a new Guid. Usernames are not checked for uniqueness here, so the
            // same name can be created twice.
            u.Id = Guid.NewGuid();
            u.Username = username;
            u.PasswordHash = SHA1Calculator.CalculateHash(password);
            _context.AddObject(u);
            return u;
        }

        public void DeleteUser(IUser iUser, IMessage messageService, IObjectSelector objectSelector)
        {
            if (messageService == null) throw new ArgumentNullException("messageService");
            if (objectSelector == null) throw new ArgumentNullException("objectSelector");
            var user = iUser as User;
            // Objects that are not User are ignored without error, whereas DeleteGroup throws for
            // the equivalent case.
            if (user == null) return;
            if (user.AllOwnedTransactions.Any())
            {
                var s = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserManagement.DeletedUserHasTransactions", "Text", "The user being deleted ({0}) still has some transactions. Select the new owner of those transactions.");
                var buttons = new ButtonTranslations { Close = LanguageDictionary.Current.Translate<string>("Loc.Common.ButtonSelect", "Content", "Select...") };
                // The explanation dialog is shown before the selector opens, with its single close
                // button relabelled as the select action.
                messageService.ShowDialog(StringExtensions.FormatEx(s, new object[] { user.Username }), MessageType.InfoQuestion, CommonButtonTypes.CloseButton, buttons);
                // The user being deleted is left out of the candidate list, and only the Username
                // column is offered. If several users are picked, only the first becomes the new
                // owner.
                var result = objectSelector.Show(typeof(User), GetAllUsers().Except(new[] { user }), new[] { "Username" });
                if (result != null && result.Any())
                {
                    var newOwner = (User)result[0];
                    // Iterates a snapshot, so changes SetOwner makes to the owned collection do
                    // not disturb the loop.
                    foreach (var transaction in user.AllOwnedTransactions.ToList())
                        transaction.SetOwner(newOwner, _context);
                }
                else
                {
                    var s2 = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserManagement.UserCannotBeDeletedOwnsTransactions", "Text", "Could not delete user {0} since he/she still owns some transactions.");
                    messageService.ShowDialog(StringExtensions.FormatEx(s2, new object[] { user.Username }));
                    // Returns before anything is deleted, so declining the selector leaves the
                    // user and their rows untouched.
                    return;
                }
            }

            // Cascading delete is not implemented in EF 
            foreach (var settings in user.UserSetting.ToList())
                _context.DeleteObject(settings);

            // The ToList snapshots here and above keep each deletion from altering the collection
            // being iterated.
            foreach (var val in user.DefaultReportSpecificValues.ToList())
                _context.DeleteObject(val);

            foreach (var val in user.UserGeneralTextValues.ToList())
                _context.DeleteObject(val);

            // The user is deleted only after all three dependent collections have been removed.
            _context.DeleteObject(user);
        }

        public void Commit()
        {
            // All staged adds, ownership changes and deletes from this manager are written in this
            // one call.
            _context.SaveChanges();
        }

        public IEnumerable<IUser> GetAllUsers()
        {
            return _context.GetQuery<User>();
        }

        public IEnumerable<IPrivilege> GetAllPrivileges()
        {
            return _context.GetQuery<UserPrivilege>();
        }

        public IUserGroup CreateGroup(string name)
        {
            if (name == null) throw new ArgumentNullException("name");

            var group = _context.CreateObject<UserGroup>();
            group.Id = Guid.NewGuid();
            group.Name = name;
            _context.AddObject(group);
            return group;
        }

        public void DeleteGroup(IUserGroup igroup)
        {
            var group = igroup as UserGroup;
            // A group of any other type is an error here, unlike a non-User passed to DeleteUser,
            // which returns quietly.
            if (group == null) throw new InvalidOperationException("group must be of type UserGroup");

            // Cascading delete is not implemented in EF 
            foreach (var val in group.UserGroupGeneralTextValues.ToList())
                _context.DeleteObject(val);

            _context.DeleteObject(group);
        }

        public IEnumerable<IUserGroup> GetAllGroups()
        {
            return _context.GetQuery<UserGroup>();
        }
    }
}
