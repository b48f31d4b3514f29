using System;
using System.Collections.Generic;

using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.UserManagement
{
    /// <summary>
    /// Represents a group of users
    /// </summary>
    public interface IUserGroup
    {
        /// <summary>
        /// Stable identity of the group, which stays the same when Name is renamed.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Name describing the role
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// All users in this group
        /// </summary>
        IEnumerable<IUser> Users { get; }

        /// <summary>
        /// Users and Privileges are read-only sequences, so membership changes only through these
        /// methods.
        /// </summary>
        void AddUser(IUser user);
        void RemoveUser(IUser user);

        /// <summary>
        /// Privileges that belongs to the role
        /// </summary>
        IEnumerable<IPrivilege> Privileges { get; }

        /// <summary>
        /// General texts for this user group. May be used in communication with supplier.
        /// </summary>
        IEnumerable<IGeneralTextValue> UserGroupGeneralTextValues { get; }

        /// <summary>
        /// Set the values of the general text
        /// </summary>
        /// <param name="values">The general texts values</param>
        void SetGeneralTexts(IEnumerable<IGeneralTextValue> values);
        /// <summary>
        /// Privileges added here apply to every user of the group through IUser.Privileges.
        /// </summary>
        void AddPrivilege(IPrivilege privilege);
        void RemovePrivilege(IPrivilege privilege);

        /// <summary>
        /// Verifies if a user has privilege
        /// </summary>
        bool HasPrivilege(IPrivilege privilege);

        /// <summary>
        /// Verifies if a user has privilege using privilege key
        /// </summary>
        bool HasPrivilege(string privilegeKey);
    }
}
