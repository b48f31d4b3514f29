/*
 * An archive database entity that both records where an archive lives and opens contexts on it.
 * GetDatabaseVersion opens a raw connection for a provider and connection string and reads the
 * version stored in GlobalSettingSet. It reports failures through a DatabaseError instead of
 * throwing. CanBeUsed builds on it to turn a connection error or a version mismatch into a
 * localized message. Create opens a sales data context over the same Provider and
 * ConnectionString. The scalar properties are Entity Framework properties that report the change
 * before and after each assignment.
 */
namespace NormeRa.PelviVan.Data
{
    using System;
    using System.Data.Common;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using NormeRa.PelviVan.Data.Helpers;
    using Tomers.WPF.Localization;
    using ZALRIRO.Common.Utils.Extensions;

    /// <summary>
    /// A database that archived transactions are moved to. It must hold the same model at
    /// NormeRaEntities.RequiredDatabaseVersion to be used.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="ArchiveDatabase")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class ArchiveDatabase : EntityObject, ISalesDataContextFactory
    {
        /// <summary>
        /// CanBeUsed puts the value's name into its message whenever it is not Success.
        /// </summary>
        public enum DatabaseError
        {
            Success,
            ErrorCouldNotConnectToDatabase,
            ErrorCouldNotGetVersion,
            ErrorCouldNotGetLastDataPullDate,
            ErrorCouldNotGetLastRetentionPeriod
        }

        /// <summary>
        /// Opens the database and reads its db_version setting. Returns null with the error set when
        /// the database cannot be opened or has no readable version.
        /// </summary>
        public static Version GetDatabaseVersion(string provider, string connectionString, out DatabaseError error)
        {
            // Declared outside the try so that a connection that was created but failed to open
            // can still be disposed in the catch.
            DbConnection connection = null;
            try
            {
                connection = NormeRaEntities.GetDbConnection(provider, connectionString);
                connection.Open();
            }
            catch (Exception)
            {
                // The connection is null here when GetDbConnection itself threw.
                connection?.Dispose();
                error = DatabaseError.ErrorCouldNotConnectToDatabase;
                return null;
            }

            // From here on, the open connection is disposed whether the read succeeds or fails.
            using (connection)
            {
                try
                {
                    // First throws when no db_version row exists, and Version.Parse throws on text
                    // such as "1" that has no minor part; both cases land in the catch as
                    // ErrorCouldNotGetVersion.
                    var value = connection.ExecuteReader("SELECT \"Value\" FROM GlobalSettingSet WHERE \"Key\"='db_version'", reader => reader.GetString(0)).First();
                    // Success is set before parsing, but a failed parse makes the catch overwrite
                    // it, so Success is only ever returned together with a version.
                    error = DatabaseError.Success;
                    return Version.Parse(value);
                }
                catch (Exception)
                {
                    error = DatabaseError.ErrorCouldNotGetVersion;
                    return null;
                }
            }
        }

        /// <summary>
        /// A context over this archive database; the caller disposes it.
        /// </summary>
        public ISalesDataContext Create()
        {
            // No version check is made here; CanBeUsed performs it with the same Provider and
            // ConnectionString.
            return NormeRaEntities.ConstructContext(Provider, ConnectionString);
        }

        /// <summary>
        /// True when the database can be reached and is at the required version; otherwise false
        /// with the reason in message.
        /// </summary>
        public bool CanBeUsed(out string message)
        {
            DatabaseError error;
            var version = GetDatabaseVersion(Provider, ConnectionString, out error);
            // Both a connect failure and a version-read failure give the cannot-be-reached
            // message, with the error name as its second value.
            if (error != DatabaseError.Success)
            {
                message = LanguageDictionary.Current.Translate<string>("Loc.Sales.ArchiveDatabase.CannotBeReached", "Text",
                    "The archive database {0} cannot be used ({1}).").FormatEx(Name, error);
                return false;
            }
            // Version equality compares every component, so an archive at 2.1 does not match a
            // required 2.1.0, because the build number is -1 in one and 0 in the other.
            if (version != NormeRaEntities.RequiredDatabaseVersion)
            {
                message = LanguageDictionary.Current.Translate<string>("Loc.Sales.ArchiveDatabase.WrongVersion", "Text",
                    "The archive database {0} has version {1}, but version {2} is required.").FormatEx(Name, version, NormeRaEntities.RequiredDatabaseVersion);
                return false;
            }
            message = null;
            return true;
        }

        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Id is the entity key, so the change is reported only when the value differs; the
                // other setters report on every assignment.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                // The false argument makes the setter reject null, in line with IsNullable=false,
                // so Name, Provider and ConnectionString must each be set before the entity is
                // saved.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private string _Name;

        /// <summary>
        /// The ADO.NET provider invariant name, one of NormeRaEntities.Providers.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Provider
        {
            get
            {
                return _Provider;
            }
            set
            {
                ReportPropertyChanging("Provider");
                _Provider = StructuralObject.SetValidValue(value, false, "Provider");
                ReportPropertyChanged("Provider");
            }
        }
        private string _Provider;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string ConnectionString
        {
            get
            {
                return _ConnectionString;
            }
            set
            {
                ReportPropertyChanging("ConnectionString");
                _ConnectionString = StructuralObject.SetValidValue(value, false, "ConnectionString");
                ReportPropertyChanged("ConnectionString");
            }
        }
        private string _ConnectionString;

        /// <summary>
        /// Only active databases are offered when archiving.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                ReportPropertyChanging("IsActive");
                _IsActive = StructuralObject.SetValidValue(value, "IsActive");
                ReportPropertyChanged("IsActive");
            }
        }
        private global::System.Boolean _IsActive;

        #endregion
    }
}
