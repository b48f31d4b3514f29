/*
 * Defines the persisted user record as an Entity Framework entity: scalar properties, one complex
 * property and several navigation properties are tracked through the EntityObject
 * change-notification and relationship APIs. On top of those columns it adds privilege checks
 * through the user's group, allocation of the next free transaction number from a per-user range,
 * generic key/value settings stored as UserSetting rows, per-user general texts and
 * report-specific default values. ArchiveClone produces a deactivated copy of a user, and
 * ToHandlerCom maps a user onto a service transfer object. Most settings and text methods change
 * the related collections or the context this entity belongs to, so saving is left to the caller;
 * GetNextTransactionNumber instead saves through its own context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.Reporting;
using NormeRa.UserManagement;
namespace NormeRa.PelviVan.Data
{
    /// <summary>
    /// Entity class for the "User" type of the model namespace given in the attribute; IsReference
    /// on the data contract keeps object identity when the user and its related entities are
    /// serialized together.
    /// </summary>
    [Serializable]
    [EdmEntityType(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "User")]
    [DataContract(IsReference = true)]
    public class User : EntityObject, IUser
    {
        #region Entity members
        /// <summary>
        /// Entity key; its setter is the only one that skips notification when the value does not
        /// change.
        /// </summary>
        private Guid _Id;
        private string _Username;
        private string _PasswordHash;
        /// <summary>
        /// Inclusive bounds of the transaction numbers this user may hand out, plus the stored
        /// cursor that GetNextTransactionNumber advances.
        /// </summary>
        private long _NumberRangeStart;
        private long _NumberRangeEnd;
        private long _NextTransactionNumber;
        /// <summary>
        /// Optional image bytes; the only nullable reference-type scalar besides the DateTime?
        /// filter fields.
        /// </summary>
        private byte[] _Logo;
        private string _FusionExportPath;
        private string _UnitDisplayFormat;
        private string _ReportFooterText;
        private string _ReportGeneralText;
        private string _ReportSubtitleFormat;
        private DateTime _LastActivity;
        private bool _ReportsStraightToPdf;
        private bool _IsDeactivated;
        private int _ReactivationCount;
        /// <summary>
        /// Optional date bounds for transaction filters; null means the bound is not set.
        /// </summary>
        private DateTime? _FilterTransactionLastOpenedStart;
        private DateTime? _FilterTransactionLastOpenedEnd;
        private DateTime? _FilterTransactionAddedStart;
        private DateTime? _FilterTransactionAddedEnd;
        /// <summary>
        /// Backing field for the complex property, with a flag recording whether the getter or
        /// setter has already run once for it.
        /// </summary>
        private PricingColumnVisibility _PricingColumnVisibility;
        private bool _PricingColumnVisibilityInitialized;

        /// <summary>
        /// Factory taking every non-nullable column except the ones that have field defaults
        /// (Culture, the supplier, salesperson and reseller strings), which keep their default
        /// values.
        /// </summary>
        public static User CreateUser(Guid id, string username, string passwordHash, long numberRangeStart, long numberRangeEnd, long nextTransactionNumber, PricingColumnVisibility pricingColumnVisibility, string fusionExportPath, string unitDisplayFormat, string reportFooterText, string reportGeneralText, string reportSubtitleFormat, DateTime lastActivity, bool reportsStraightToPdf, bool isDeactivated, int reactivationCount)
        {
            // The object initializer runs after the constructor, so the constructor's empty-string
            // and LastActivity defaults are overwritten by the arguments; a null
            // pricingColumnVisibility is rejected by VerifyComplexObjectIsNotNull before the
            // object is returned.
            return new User
                   {
                       Id = id,
                       Username = username,
                       PasswordHash = passwordHash,
                       NumberRangeStart = numberRangeStart,
                       NumberRangeEnd = numberRangeEnd,
                       NextTransactionNumber = nextTransactionNumber,
                       PricingColumnVisibility = StructuralObject.VerifyComplexObjectIsNotNull(pricingColumnVisibility, "PricingColumnVisibility"),
                       FusionExportPath = fusionExportPath,
                       UnitDisplayFormat = unitDisplayFormat,
                       ReportFooterText = reportFooterText,
                       ReportGeneralText = reportGeneralText,
                       ReportSubtitleFormat = reportSubtitleFormat,
                       LastActivity = lastActivity,
                       ReportsStraightToPdf = reportsStraightToPdf,
                       IsDeactivated = isDeactivated,
                       ReactivationCount = reactivationCount
                   };
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public Guid Id
        {
            get { return _Id; }
            set
            {
                // Assigning the same Guid again raises no change events, so the entity is not
                // marked modified by a no-op key assignment.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Username
        {
            get { return _Username; }
            set
            {
                // Unlike Id, this and the following setters always raise the changing/changed pair
                // even for an unchanged value; the false argument marks the column non-nullable,
                // so SetValidValue rejects null.
                ReportPropertyChanging("Username");
                _Username = StructuralObject.SetValidValue(value, false, "Username");
                ReportPropertyChanged("Username");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string PasswordHash
        {
            get { return _PasswordHash; }
            set
            {
                ReportPropertyChanging("PasswordHash");
                _PasswordHash = StructuralObject.SetValidValue(value, false, "PasswordHash");
                ReportPropertyChanged("PasswordHash");
            }
        }

        /// <summary>
        /// The backing field is declared in the Default values region with "en-US", so a new user
        /// starts with that culture until set.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Culture
        {
            get { return _Culture; }
            set
            {
                ReportPropertyChanging("Culture");
                _Culture = StructuralObject.SetValidValue(value, false, "Culture");
                ReportPropertyChanged("Culture");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public long NumberRangeStart
        {
            get { return _NumberRangeStart; }
            set
            {
                ReportPropertyChanging("NumberRangeStart");
                _NumberRangeStart = StructuralObject.SetValidValue(value, "NumberRangeStart");
                ReportPropertyChanged("NumberRangeStart");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public long NumberRangeEnd
        {
            get { return _NumberRangeEnd; }
            set
            {
                ReportPropertyChanging("NumberRangeEnd");
                _NumberRangeEnd = StructuralObject.SetValidValue(value, "NumberRangeEnd");
                ReportPropertyChanged("NumberRangeEnd");
            }
        }

        /// <summary>
        /// The in-memory value can lag behind the database, because GetNextTransactionNumber
        /// updates a separately loaded copy of this user.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public long NextTransactionNumber
        {
            get { return _NextTransactionNumber; }
            set
            {
                ReportPropertyChanging("NextTransactionNumber");
                _NextTransactionNumber = StructuralObject.SetValidValue(value, "NextTransactionNumber");
                ReportPropertyChanged("NextTransactionNumber");
            }
        }

        /// <summary>
        /// Defaults to an empty string from the Default values region; SupplierUsername and
        /// ArchiveClone read it.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string ValvaRoUsername
        {
            get { return _ValvaRoUsername; }
            set
            {
                ReportPropertyChanging("ValvaRoUsername");
                _ValvaRoUsername = StructuralObject.SetValidValue(value, false, "ValvaRoUsername");
                ReportPropertyChanged("ValvaRoUsername");
            }
        }

        /// <summary>
        /// Exposed again as SupplierPassword and copied unchanged by ArchiveClone.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string ValvaRoPassword
        {
            get { return _ValvaRoPassword; }
            set
            {
                ReportPropertyChanging("ValvaRoPassword");
                _ValvaRoPassword = StructuralObject.SetValidValue(value, false, "ValvaRoPassword");
                ReportPropertyChanged("ValvaRoPassword");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string SalespersonName
        {
            get { return _SalespersonName; }
            set
            {
                ReportPropertyChanging("SalespersonName");
                _SalespersonName = StructuralObject.SetValidValue(value, false, "SalespersonName");
                ReportPropertyChanged("SalespersonName");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string SalespersonPhone
        {
            get { return _SalespersonPhone; }
            set
            {
                ReportPropertyChanging("SalespersonPhone");
                _SalespersonPhone = StructuralObject.SetValidValue(value, false, "SalespersonPhone");
                ReportPropertyChanged("SalespersonPhone");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string SalespersonFax
        {
            get { return _SalespersonFax; }
            set
            {
                ReportPropertyChanging("SalespersonFax");
                _SalespersonFax = StructuralObject.SetValidValue(value, false, "SalespersonFax");
                ReportPropertyChanged("SalespersonFax");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string SalespersonEmail
        {
            get { return _SalespersonEmail; }
            set
            {
                ReportPropertyChanging("SalespersonEmail");
                _SalespersonEmail = StructuralObject.SetValidValue(value, false, "SalespersonEmail");
                ReportPropertyChanged("SalespersonEmail");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string ResellerName
        {
            get { return _ResellerName; }
            set
            {
                ReportPropertyChanging("ResellerName");
                _ResellerName = StructuralObject.SetValidValue(value, false, "ResellerName");
                ReportPropertyChanged("ResellerName");
            }
        }

        /// <summary>
        /// Nullable column: the true argument lets SetValidValue accept null, and ArchiveClone and
        /// the getter both handle the null case.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public byte[] Logo
        {
            get { return StructuralObject.GetValidValue(_Logo); }
            set
            {
                ReportPropertyChanging("Logo");
                _Logo = StructuralObject.SetValidValue(value, true, "Logo");
                ReportPropertyChanged("Logo");
            }
        }

        /// <summary>
        /// Stored unexpanded; ExpandedFusionExportPath resolves environment variables on every
        /// read.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string FusionExportPath
        {
            get { return _FusionExportPath; }
            set
            {
                ReportPropertyChanging("FusionExportPath");
                _FusionExportPath = StructuralObject.SetValidValue(value, false, "FusionExportPath");
                ReportPropertyChanged("FusionExportPath");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string UnitDisplayFormat
        {
            get { return _UnitDisplayFormat; }
            set
            {
                ReportPropertyChanging("UnitDisplayFormat");
                _UnitDisplayFormat = StructuralObject.SetValidValue(value, false, "UnitDisplayFormat");
                ReportPropertyChanged("UnitDisplayFormat");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string ReportFooterText
        {
            get { return _ReportFooterText; }
            set
            {
                ReportPropertyChanging("ReportFooterText");
                _ReportFooterText = StructuralObject.SetValidValue(value, false, "ReportFooterText");
                ReportPropertyChanged("ReportFooterText");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string ReportGeneralText
        {
            get { return _ReportGeneralText; }
            set
            {
                ReportPropertyChanging("ReportGeneralText");
                _ReportGeneralText = StructuralObject.SetValidValue(value, false, "ReportGeneralText");
                ReportPropertyChanged("ReportGeneralText");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string ReportSubtitleFormat
        {
            get { return _ReportSubtitleFormat; }
            set
            {
                ReportPropertyChanging("ReportSubtitleFormat");
                _ReportSubtitleFormat = StructuralObject.SetValidValue(value, false, "ReportSubtitleFormat");
                ReportPropertyChanged("ReportSubtitleFormat");
            }
        }

        /// <summary>
        /// A new instance starts one day in the past, as set in the constructor.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public DateTime LastActivity
        {
            get { return _LastActivity; }
            set
            {
                ReportPropertyChanging("LastActivity");
                _LastActivity = StructuralObject.SetValidValue(value, "LastActivity");
                ReportPropertyChanged("LastActivity");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool ReportsStraightToPdf
        {
            get { return _ReportsStraightToPdf; }
            set
            {
                ReportPropertyChanging("ReportsStraightToPdf");
                _ReportsStraightToPdf = StructuralObject.SetValidValue(value, "ReportsStraightToPdf");
                ReportPropertyChanged("ReportsStraightToPdf");
            }
        }

        /// <summary>
        /// Initialized to an empty string by the constructor so a new user never holds null here.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string ResellerNumber
        {
            get { return _ResellerNumber; }
            set
            {
                ReportPropertyChanging("ResellerNumber");
                _ResellerNumber = StructuralObject.SetValidValue(value, false, "ResellerNumber");
                ReportPropertyChanged("ResellerNumber");
            }
        }

        /// <summary>
        /// ArchiveClone always sets this to true on the copy.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool IsDeactivated
        {
            get { return _IsDeactivated; }
            set
            {
                ReportPropertyChanging("IsDeactivated");
                _IsDeactivated = StructuralObject.SetValidValue(value, "IsDeactivated");
                ReportPropertyChanged("IsDeactivated");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int ReactivationCount
        {
            get { return _ReactivationCount; }
            set
            {
                ReportPropertyChanging("ReactivationCount");
                _ReactivationCount = StructuralObject.SetValidValue(value, "ReactivationCount");
                ReportPropertyChanged("ReactivationCount");
            }
        }

        /// <summary>
        /// Nullable DateTime columns; null is passed through the validation helper as a valid
        /// value.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? FilterTransactionLastOpenedStart
        {
            get { return _FilterTransactionLastOpenedStart; }
            set
            {
                ReportPropertyChanging("FilterTransactionLastOpenedStart");
                _FilterTransactionLastOpenedStart = StructuralObject.SetValidValue(value, "FilterTransactionLastOpenedStart");
                ReportPropertyChanged("FilterTransactionLastOpenedStart");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? FilterTransactionLastOpenedEnd
        {
            get { return _FilterTransactionLastOpenedEnd; }
            set
            {
                ReportPropertyChanging("FilterTransactionLastOpenedEnd");
                _FilterTransactionLastOpenedEnd = StructuralObject.SetValidValue(value, "FilterTransactionLastOpenedEnd");
                ReportPropertyChanged("FilterTransactionLastOpenedEnd");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? FilterTransactionAddedStart
        {
            get { return _FilterTransactionAddedStart; }
            set
            {
                ReportPropertyChanging("FilterTransactionAddedStart");
                _FilterTransactionAddedStart = StructuralObject.SetValidValue(value, "FilterTransactionAddedStart");
                ReportPropertyChanged("FilterTransactionAddedStart");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? FilterTransactionAddedEnd
        {
            get { return _FilterTransactionAddedEnd; }
            set
            {
                ReportPropertyChanging("FilterTransactionAddedEnd");
                _FilterTransactionAddedEnd = StructuralObject.SetValidValue(value, "FilterTransactionAddedEnd");
                ReportPropertyChanged("FilterTransactionAddedEnd");
            }
        }

        /// <summary>
        /// Complex property; the XML and SOAP attributes allow it to be written as an explicit null
        /// element while the model column itself is non-nullable.
        /// </summary>
        [EdmComplexProperty]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [XmlElement(IsNullable = true)]
        [SoapElement(IsNullable = true)]
        [DataMember]
        public PricingColumnVisibility PricingColumnVisibility
        {
            get
            {
                // The last argument tells the base helper whether this is the first read; the flag
                // is set right after, so the first-read handling in GetValidValue happens once per
                // instance.
                _PricingColumnVisibility = GetValidValue(_PricingColumnVisibility, "PricingColumnVisibility", false, _PricingColumnVisibilityInitialized);
                _PricingColumnVisibilityInitialized = true;
                return _PricingColumnVisibility;
            }
            set
            {
                ReportPropertyChanging("PricingColumnVisibility");
                // The base helper receives the old value as well as the new one so it can move the
                // complex object's ownership from the old instance to the new one.
                _PricingColumnVisibility = SetValidValue(_PricingColumnVisibility, value, "PricingColumnVisibility");
                // Setting the flag here too means a read after an explicit assignment does not go
                // through the first-read path.
                _PricingColumnVisibilityInitialized = true;
                ReportPropertyChanged("PricingColumnVisibility");
            }
        }

        /// <summary>
        /// Navigation to the single related group through the "User_UserGroup" association; reading
        /// returns null when no group is loaded or linked, and writing replaces the link.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "User_UserGroup", "UserGroup")]
        public UserGroup UserGroup
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UserGroup>("NormeRa.PelviVan.Data.Model.User_UserGroup", "UserGroup").Value; }
            set { ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UserGroup>("NormeRa.PelviVan.Data.Model.User_UserGroup", "UserGroup").Value = value; }
        }

        /// <summary>
        /// Exposes the relationship end itself (for loading state or attaching by key); assigning
        /// null is ignored rather than clearing the reference.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public EntityReference<UserGroup> UserGroupReference
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UserGroup>("NormeRa.PelviVan.Data.Model.User_UserGroup", "UserGroup"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference("NormeRa.PelviVan.Data.Model.User_UserGroup", "UserGroup", value);
                }
            }
        }

        /// <summary>
        /// Rows read and written by the Custom settings methods; the association string must match
        /// the model exactly or the relationship manager cannot resolve it.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "UserUserSetting", "UserSetting")]
        public EntityCollection<UserSetting> UserSetting
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<UserSetting>("NormeRa.PelviVan.Data.Model.UserUserSetting", "UserSetting"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection("NormeRa.PelviVan.Data.Model.UserUserSetting", "UserSetting", value);
                }
            }
        }

        /// <summary>
        /// Transactions linked to this user through the "Transaction_Owner" association, regardless
        /// of any filter fields above.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "Transaction_Owner", "Transaction")]
        public EntityCollection<Transaction> AllOwnedTransactions
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Transaction>("NormeRa.PelviVan.Data.Model.Transaction_Owner", "Transaction"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection("NormeRa.PelviVan.Data.Model.Transaction_Owner", "Transaction", value);
                }
            }
        }

        /// <summary>
        /// Reseller address reference; CreateUser() gives a new user its own Address, and
        /// ToHandlerCom reads it without a null check.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "User_ResellerAddress", "Address")]
        public Address ResellerAddress
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Address>("NormeRa.PelviVan.Data.Model.User_ResellerAddress", "Address").Value; }
            set { ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Address>("NormeRa.PelviVan.Data.Model.User_ResellerAddress", "Address").Value = value; }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<Address> ResellerAddressReference
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Address>("NormeRa.PelviVan.Data.Model.User_ResellerAddress", "Address"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference("NormeRa.PelviVan.Data.Model.User_ResellerAddress", "Address", value);
                }
            }
        }

        /// <summary>
        /// Report-specific values owned by this user; GetAllReportSpecificValues only uses entries
        /// whose Transaction is null.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "ReportSpecificValue_User", "ReportSpecificValue")]
        public EntityCollection<ReportSpecificValue> DefaultReportSpecificValues
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ReportSpecificValue>("NormeRa.PelviVan.Data.Model.ReportSpecificValue_User", "ReportSpecificValue"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection("NormeRa.PelviVan.Data.Model.ReportSpecificValue_User", "ReportSpecificValue", value);
                }
            }
        }

        /// <summary>
        /// Per-user general text values, updated by SetGeneralTexts and mapped by ToHandlerCom.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "UserUserGeneralTextValue", "UserGeneralTextValue")]
        public EntityCollection<UserGeneralTextValue> UserGeneralTextValues
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<UserGeneralTextValue>("NormeRa.PelviVan.Data.Model.UserUserGeneralTextValue", "UserGeneralTextValue"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection("NormeRa.PelviVan.Data.Model.UserUserGeneralTextValue", "UserGeneralTextValue", value);
                }
            }
        }
        #endregion

        #region Default values
        /// <summary>
        /// Field initializers run before the constructor body, so every instance, including those
        /// created by the factories and ArchiveClone, starts with these values.
        /// </summary>
        private string _Culture = "en-US";
        private string _ValvaRoUsername = "";
        private string _ValvaRoPassword = "";
        private string _SalespersonName = "";
        private string _SalespersonPhone = "";
        private string _SalespersonFax = "";
        private string _SalespersonEmail = "";
        private string _ResellerName = "";
        private string _ResellerNumber = "";
        #endregion
        #region Constructors

        /// <summary>
        /// Parameterless factory: besides the constructor defaults it attaches a fresh Address with
        /// a new Guid so ResellerAddress is never null on a newly created user.
        /// </summary>
        public static User CreateUser()
        {
            return new User { ResellerAddress = new Address { Id = Guid.NewGuid() } };
        }

        /// <summary>
        /// Assigns through the property setters rather than the fields, so these defaults raise
        /// change notifications just like later edits.
        /// </summary>
        public User()
        {
            FusionExportPath = string.Empty;
            ReportFooterText = string.Empty;
            ReportGeneralText = string.Empty;
            ReportSubtitleFormat = string.Empty;
            UnitDisplayFormat = string.Empty;
            // Example: an instance created at 10:00 on a given day starts with LastActivity at
            // 10:00 the previous day, using local time.
            LastActivity = DateTime.Now - TimeSpan.FromDays(1);
            ResellerNumber = string.Empty;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Read-only aliases that expose the ValvaRo credentials under supplier names; they have no
        /// backing storage of their own.
        /// </summary>
        public string SupplierUsername
        {
            get { return ValvaRoUsername; }
        }

        public string SupplierPassword
        {
            get { return ValvaRoPassword; }
        }

        /// <summary>
        /// Looks up the privilege by key only, so a different IPrivilege instance with the same key
        /// counts as held; it reads UserGroup without the null check the string overload has.
        /// </summary>
        public bool HasPrivilege(IPrivilege privilege)
        {
            // SingleOrDefault throws when the group holds two privileges with the same key, and
            // yields null when it holds none.
            var firstOrDefault = UserGroup.Privileges.SingleOrDefault(o => o.Key == privilege.Key);
            return firstOrDefault != null;
        }
        public bool HasPrivilege(string privilegeKey)
        {
            // A user without a group holds no privilege by this overload.
            if (UserGroup == null)
            {
                return false;
            }
            var firstOrDefault = UserGroup.Privileges.SingleOrDefault(o => o.Key == privilegeKey);
            return firstOrDefault != null;
        }
        /// <summary>
        /// Explicit interface implementation that passes the group's privileges through as a plain
        /// sequence.
        /// </summary>
        IEnumerable<IPrivilege> IUser.Privileges
        {
            get { return UserGroup.Privileges.AsEnumerable(); }
        }
        /// <summary>
        /// Interface-typed view of UserGroup; the setter's "as" cast turns any IUserGroup that is
        /// not this model's UserGroup into null, which clears the link.
        /// </summary>
        public IUserGroup Group
        {
            get { return UserGroup; }
            set { UserGroup = value as UserGroup; }
        }

        /// <summary>
        /// Stores the given string as is; hashing happens before this call.
        /// </summary>
        public void SetPasswordHash(string hash)
        {
            PasswordHash = hash;
        }
        #endregion
        #region Custom accessors

        /// <summary>
        /// Null, empty or whitespace paths give an empty string; otherwise %NAME% tokens are
        /// replaced, e.g. "%TEMP%\out" becomes the temp folder followed by \out.
        /// </summary>
        public string ExpandedFusionExportPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FusionExportPath))
                {
                    return string.Empty;
                }
                return Environment.ExpandEnvironmentVariables(FusionExportPath);
            }
        }
        /// <summary>
        /// Reserves and returns the next free transaction number in this user's range, or null when
        /// the range is exhausted. It works in its own context so the cursor is read and saved from
        /// the database rather than from this possibly stale instance.
        /// </summary>
        public long? GetNextTransactionNumber()
        {
            using (var context = Services.Get<ISalesDataContext>())
            {
                // Single throws when this user's Id is not in the database, so the user must
                // already be saved.
                var freshUser = context.GetQuery<User>().Single(o => o.Id == Id);
                var nextNumber = (long?)freshUser.NextTransactionNumber;
                // Skips numbers already used by any transaction. Example: range 100–105, cursor
                // 103, transactions 103 and 104 exist: 103 → 104 → 105, and 105 is free, so it is
                // returned.
                while(context.GetQuery<Transaction>().Any(o => o.TransactionNumber == nextNumber))
                {
                    nextNumber = nextNumber + 1;
                    if (nextNumber > freshUser.NumberRangeEnd)
                    {
                        break;
                    }
                }
                // Also catches the case where the loop broke after stepping past the end, e.g.
                // cursor 105 with 105 taken gives 106, which becomes null.
                if (nextNumber > freshUser.NumberRangeEnd)
                {
                    nextNumber = null;
                }
                if (nextNumber != null)
                {
                    // The cursor never goes past NumberRangeEnd: after returning 105 in the
                    // example the stored cursor stays 105, so the following call finds 105 taken
                    // and returns null.
                    var newNextNumber = Math.Min(freshUser.NumberRangeEnd, (long)nextNumber + 1);
                    freshUser.NextTransactionNumber = newNextNumber;
                    context.SaveChanges();
                }
                // Detaches what the private context loaded before it is disposed.
                context.DetachAllEntities();
                return nextNumber;
            }
        }
        /// <summary>
        /// Lazily yields one value for every (report, transaction report setting) pair known to the
        /// report manager, using the user's stored default where one exists and a new empty value
        /// otherwise.
        /// </summary>
        public IEnumerable<ReportSpecificValue> GetAllReportSpecificValues()
        {
            // Flattens every report's settings into pairs keyed by the report's Guid so each
            // setting carries its report identity.
            var allReportSettings = Services.Get<IReportManager>().Reports.SelectMany(o => o.TransactionReportSettings.Select(o2 => new KeyValuePair<Guid, TransactionReportSetting>(o.ReportGuid, o2)));
            foreach (var reportSetting in allReportSettings)
            {
                // Matches a stored default only when it belongs to no transaction, belongs to this
                // user, and has the same report Guid and database key.
                var value = DefaultReportSpecificValues.FirstOrDefault(
                    o =>
                    o.Transaction == null && o.User.Id == Id && o.ReportGuid == reportSetting.Key &&
                    o.Key == reportSetting.Value.DatabaseKey);
                // Missing entries are created here with an empty value, a new Id and this user as
                // owner; nothing is added to a context or saved by this method.
                if (value == null)
                {
                    yield return
                        new ReportSpecificValue
                        {
                            User = this,
                            Id = Guid.NewGuid(),
                            Key = reportSetting.Value.DatabaseKey,
                            ReportGuid = reportSetting.Key,
                            Transaction = null,
                            Value = string.Empty
                        };
                }
                else
                {
                    yield return value;
                }
            }
        }
        #endregion
        #region Custom settings
        /// <summary>
        /// Returns defaultValue only when no row has the key; with several rows for the key the
        /// first one found wins.
        /// </summary>
        public T GetSetting<T>(string key, T defaultValue)
        {
            var firstOrDefault = UserSetting.FirstOrDefault(o => o.Key == key);
            if (firstOrDefault == null)
            {
                return defaultValue;
            }
            // A stored string that fails to parse with a FormatException comes back as default(T),
            // not as defaultValue.
            return ConvertFromDatabaseString<T>(firstOrDefault.Value);
        }

        /// <summary>
        /// Updates the first row with the key, or creates a new row flagged IsSingle; the value is
        /// stored as the invariant-culture string form of T.
        /// </summary>
        public void SetSetting<T>(string key, T value)
        {
            (UserSetting.FirstOrDefault(o => o.Key == key) ?? CreateUserSetting(key, true)).Value =
                ConvertToDatabaseString(value);
        }
        
        /// <summary>
        /// Reads every row with the key, whether or not it is flagged IsSingle, converting each
        /// one; an unknown key gives an empty collection.
        /// </summary>
        public Collection<T> GetCollectionSetting<T>(string key)
        {
            var result = new Collection<T>();
            foreach (var userSetting in UserSetting.Where(o => o.Key == key))
            {
                result.Add(ConvertFromDatabaseString<T>(userSetting.Value));
            }
            return result;
        }

        /// <summary>
        /// Applies the difference between the stored and the wanted values. Example: stored {1, 2},
        /// wanted {2, 3}: a row for 3 is added, the row for 1 is deleted, and 2 is left alone.
        /// </summary>
        public void SetCollectionSetting<T>(string key, IEnumerable<T> values)
        {
            var currentValues = GetCollectionSetting<T>(key);
            var newValues = values as T[] ?? values.ToArray();
            // Except compares by value and drops duplicates, so wanting {3, 3} adds a single row
            // for 3.
            foreach (var value in newValues.Except(currentValues).ToList())
            {
                CreateUserSetting(key, false).Value = ConvertToDatabaseString(value);
            }
            // Each removed value is located by its string form and deleted through the context
            // this entity belongs to.
            foreach (var value in currentValues.Except(newValues))
            {
                // FindExact uses SingleOrDefault, so two rows with the same key and string value
                // make it throw.
                var userSetting = FindExact(key, value);
                if (userSetting != null)
                {
                    this.GetContext().DeleteObject(userSetting);
                }
            }
        }

        /// <summary>
        /// Creates a UserSetting through the context this user belongs to and adds it there, so the
        /// user must be attached to a context; IsSingle separates single-value settings from
        /// collection entries.
        /// </summary>
        private UserSetting CreateUserSetting(string key, bool isSingle)
        {
            var context = this.GetContext();
            var result = context.CreateObject<UserSetting>();
            result.Id = Guid.NewGuid();
            result.User = this;
            result.Key = key;
            result.IsSingle = isSingle;
            context.AddObject<UserSetting>(result);
            return result;
        }

        /// <summary>
        /// Serializes with the type's TypeDescriptor converter in invariant culture, so stored
        /// strings do not depend on the current culture.
        /// </summary>
        private static string ConvertToDatabaseString<T>(T value)
        {
            return TypeDescriptor.GetConverter(typeof (T)).ConvertToInvariantString(value);
        }

        /// <summary>
        /// Reverse of ConvertToDatabaseString, using the same converter and invariant culture.
        /// </summary>
        private static T ConvertFromDatabaseString<T>(string value)
        {
            var converter = TypeDescriptor.GetConverter(typeof (T));
            try
            {
                return (T) converter.ConvertFromInvariantString(value);
            }
            catch (FormatException)
            {
                // Only FormatException is turned into a default; any other exception from the
                // converter propagates.
                return default(T);
            }
        }
        /// <summary>
        /// Compares on the serialized string, so values that convert to the same text are treated
        /// as the same setting.
        /// </summary>
        private UserSetting FindExact<T>(string key, T value)
        {
            var stringValue = ConvertToDatabaseString(value);
            return UserSetting.SingleOrDefault(o => o.Key == key && o.Value == stringValue);
        }
        #endregion
        /// <summary>
        /// Copies values onto this user's general text rows, matching by the general text's Id,
        /// creating rows for texts the user lacks and skipping texts whose entity is marked
        /// deleted.
        /// </summary>
        public void SetGeneralTexts(IEnumerable<IGeneralTextValue> allValues)
        {
            foreach (var generalTextValue in allValues)
            {
                if (generalTextValue.GeneralText.EntityState == System.Data.Entity.EntityState.Deleted)
                {
                    continue;
                }
                // The comparison reads GeneralText.Id on both sides, so every stored value needs
                // its GeneralText loaded.
                var userValue =
                    UserGeneralTextValues.FirstOrDefault(o => o.GeneralText.Id == generalTextValue.GeneralText.Id);
                if (userValue == null)
                {
                    // A new row is linked by setting its User and GeneralText; it is not added to
                    // a context here.
                    userValue = new UserGeneralTextValue();
                    userValue.Id = Guid.NewGuid();
                    userValue.User = this;
                    userValue.GeneralText = generalTextValue.GeneralText;
                }
                // A null incoming value is stored as an empty string.
                userValue.Value = generalTextValue.Value ?? string.Empty;
            }
        }
        #region Custom texts
        /// <summary>
        /// Pairs the user-scope general text templates, in their Order, with this user's stored
        /// values; the given context supplies the templates while the values come from this
        /// entity's collection.
        /// </summary>
        public GeneralTextValueCollection GetGeneralTextCollection(ISalesDataContext context)
        {
            var generalTextValueTemplates = context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.User).OrderBy(o => o.Order);
            var generalTexts = UserGeneralTextValues;
            return new GeneralTextValueCollection(generalTextValueTemplates, generalTexts);
        }
        #endregion
        /// <summary>
        /// Builds a deactivated copy with a new Id placed in the given group; related settings,
        /// transactions, report-specific values and general text values are not copied.
        /// </summary>
        public User ArchiveClone(UserGroup userGroup)
        {
            // The address is cloned and the logo bytes are copied with ToArray, so the archive
            // does not share them with the source; Group goes through the Group setter and its
            // cast.
            return new User
                   {
                       Id = Guid.NewGuid(),
                       Username = Username,
                       PasswordHash = PasswordHash,
                       IsDeactivated = true,
                       ValvaRoUsername = ValvaRoUsername,
                       ValvaRoPassword = ValvaRoPassword,
                       ResellerNumber = ResellerNumber,
                       ResellerName = ResellerName,
                       Culture = Culture,
                       Group = userGroup,

                       NumberRangeStart = NumberRangeStart,
                       NumberRangeEnd = NumberRangeEnd,
                       NextTransactionNumber = NextTransactionNumber,
                       SalespersonEmail = SalespersonEmail,
                       SalespersonName = SalespersonName,
                       SalespersonFax = SalespersonFax,
                       SalespersonPhone = SalespersonPhone,
                       UnitDisplayFormat = UnitDisplayFormat,
                       ResellerAddress = ResellerAddress == null ? null : ResellerAddress.Clone(),
                       Logo = Logo == null ? null : Logo.ToArray(),
                       ReportFooterText = ReportFooterText,
                       ReportGeneralText = ReportGeneralText,
                       ReportSubtitleFormat = ReportSubtitleFormat,
                       ReportsStraightToPdf = ReportsStraightToPdf,

                       FilterTransactionAddedEnd = FilterTransactionAddedEnd,
                       FilterTransactionAddedStart = FilterTransactionAddedStart,
                       FilterTransactionLastOpenedEnd = FilterTransactionLastOpenedEnd,
                       FilterTransactionLastOpenedStart = FilterTransactionLastOpenedStart,
                       FusionExportPath = FusionExportPath,
                       LastActivity = LastActivity,
                       ReactivationCount = ReactivationCount,
                       PricingColumnVisibility = PricingColumnVisibility.Clone()
                   };
        }

        /// <summary>
        /// Maps the user onto a service transfer object. UserGroup and ResellerAddress are read
        /// without a null check, so both need to be set before calling.
        /// </summary>
        public NormeRaService.HandlerCom ToHandlerCom()
        {
            var result = new NormeRaService.HandlerCom();
            result.UserGroupId = UserGroup.Id;
            result.ResellerNumber = ResellerNumber;
            result.ResellerName = ResellerName;
            result.Address = ResellerAddress.ToAddressCom();
            result.Name = SalespersonName;
            result.Fax = SalespersonFax;
            result.Phone = SalespersonPhone;
            result.Email = SalespersonEmail;
            // Each text's Number and Name come from its GeneralText, which therefore needs to be
            // loaded; when the collection is null the field stays unset.
            if (UserGeneralTextValues != null)
            {
                result.UserGeneralTexts =
                    UserGeneralTextValues.Select(o => new NormeRaService.GeneralTextCom
                    {
                        Number = o.GeneralText.Number,
                        Title = o.GeneralText.Name,
                        Value = o.Value
                    }).
                        ToArray();
            }
            // Group-level texts are included only when a group exists and has a general text
            // collection.
            if (UserGroup != null && UserGroup.UserGroupGeneralTextValues != null)
            {
                result.UserGroupGeneralTexts =
                    UserGroup.UserGroupGeneralTextValues.Select(o => new NormeRaService.GeneralTextCom
                    {
                        Number = o.GeneralText.Number,
                        Title = o.GeneralText.Name,
                        Value = o.Value
                    }).
                        ToArray();
            }
            return result;
        }
    }
}
