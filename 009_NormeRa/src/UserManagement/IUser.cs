using System.Collections.Generic;

namespace NormeRa.UserManagement
{
    /// <summary>
    /// Represents a single person accessing this program.
    /// </summary>
    public interface IUser
    {
        /// <summary>
        /// Unique name of the user
        /// </summary>
        string Username { get; set; }

        /// <summary>
        /// Gets and sets the group this user belongs to.
        /// </summary>
        IUserGroup Group { get; set; }

        /// <summary>
        /// All privileges for this user, bot through the group and the user role.
        /// </summary>
        IEnumerable<IPrivilege> Privileges { get; }

        /// <summary>
        /// Supplier username for supplier web service.
        /// </summary>
        string SupplierUsername { get; }

        /// <summary>
        /// Supplier password for supplier web service.
        /// </summary>
        string SupplierPassword { get; }

        /// <summary>
        /// Is this user deactivated
        /// </summary>
        bool IsDeactivated { get; set; }

        /// <summary>
        /// Number of times this users has been reactivated.
        /// </summary>
        int ReactivationCount { get; set; }

        /// <summary>
        /// Checks privileges coming from both the user and its group.
        /// </summary>
        bool HasPrivilege(IPrivilege privilege);
        /// <summary>
        /// Compares by the static privilege key, so no IPrivilege instance is needed.
        /// </summary>
        bool HasPrivilege(string privilegeKey);
        /// <summary>
        /// Takes an already computed hash, not the plain password.
        /// </summary>
        void SetPasswordHash(string hash);
    }
}
