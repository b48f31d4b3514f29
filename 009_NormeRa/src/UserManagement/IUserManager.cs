using System.Collections.Generic;

using Common.UI.ServiceLocator;

namespace NormeRa.UserManagement
{
    /// <summary>
    /// Manages users, groups and priviliges.
    /// </summary>
    public interface IUserManager
    {
        /// <summary>
        /// Creates a user and sets its password.
        /// </summary>
        IUser CreateUser(string username, string password);

        /// <summary>
        /// Deletes the specific user
        /// </summary>
        void DeleteUser(IUser user, IMessage messageService, IObjectSelector objectSelector);

        /// <summary>
        /// Includes deactivated users; check IsDeactivated where that matters.
        /// </summary>
        IEnumerable<IUser> GetAllUsers();


        /// <summary>
        /// Creates a group for users
        /// </summary>
        IUserGroup CreateGroup(string name);

        /// <summary>
        /// Deletes the specific group
        /// </summary>
        void DeleteGroup(IUserGroup group);

        /// <summary>
        /// Returns every group, including any that has no users.
        /// </summary>
        IEnumerable<IUserGroup> GetAllGroups();


        /// <summary>
        /// Lists every privilege that can be granted to a group.
        /// </summary>
        IEnumerable<IPrivilege> GetAllPrivileges();

        /// <summary>
        /// Commits changes
        /// </summary>
        void Commit();
    }
}
