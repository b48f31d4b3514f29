/*
 * Carries one user's account, reseller and salesperson data, settings, default report values and
 * general text values in a form XmlSerializer can write and read. The User constructor captures a
 * database user for export. On import, CopyUserProperties and CopyUserSettings write the data back
 * onto a database User, either the same user or a different one. Byte data travels as Base64 text
 * and the group as its Guid, which the caller maps back to a UserGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.UserManagement;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    [Serializable]
    public class ExportedUser
    {
        public ExportedUser() { }

        /// <summary>
        /// user.UserGroup and the three setting collections must be non-null, since each is read
        /// without a check.
        /// </summary>
        public ExportedUser(User user)
        {
            UserName = user.Username;
            Password = user.PasswordHash;
            Culture = user.Culture;
            FusionExportPath = user.FusionExportPath;
            FuturaPlanUsername = user.ValvaRoUsername;
            FuturaPlanPassword = user.ValvaRoPassword;
            Group = user.Group;
            // A missing logo stays null here, and CopyUserProperties turns a null Logo back into a
            // null byte array.
            if (user.Logo != null)
                Logo = Convert.ToBase64String(user.Logo);

            // On a newly constructed object ResellerAddress is null, so a fresh Address is always
            // created before the user's address data is copied into it.
            if (ResellerAddress == null)
                ResellerAddress = new Address();
            ResellerAddress.CopyDataFrom(user.ResellerAddress);

            ResellerName = user.ResellerName;
            ResellerNumber = user.ResellerNumber;
            SalespersonEmail = user.SalespersonEmail;
            SalespersonFax = user.SalespersonFax;
            SalespersonName = user.SalespersonName;
            SalespersonPhone = user.SalespersonPhone;

            UnitDisplayFormat = user.UnitDisplayFormat;
            NextTransactionNumber = user.NextTransactionNumber;
            NumberRangeStart = user.NumberRangeStart;
            NumberRangeEnd = user.NumberRangeEnd;
            ReportFooterText = user.ReportFooterText;
            IsDeactivated = user.IsDeactivated;
            GroupId = user.UserGroup.Id;

            UserSettings = user.UserSetting.Select(o => new ExportedUserSetting(o)).ToList();
            DefaultTransactionReportSettings = user.DefaultReportSpecificValues.Select(o => new ExportedUserTransactionReportSetting(o)).ToList();
            GeneralTextValues = user.UserGeneralTextValues.Select(o => new ExportedGeneralTextValue(o)).ToList();
        }

        /// <summary>
        /// With copyToDifferentUser false, name, password hash, number range, next transaction
        /// number and group are restored too; otherwise the target keeps its own. In the first case
        /// groupMap must contain GroupId, since the dictionary indexer is used.
        /// </summary>
        internal void CopyUserProperties(User dbUser, Dictionary<Guid, UserGroup> groupMap, bool copyToDifferentUser)
        {
            if (!copyToDifferentUser)
            {
                dbUser.Username = UserName;
                dbUser.PasswordHash = Password;
                dbUser.NumberRangeEnd = NumberRangeEnd;
                dbUser.NumberRangeStart = NumberRangeStart;
                dbUser.NextTransactionNumber = NextTransactionNumber;
                dbUser.Group = groupMap[GroupId];
            }
            dbUser.Culture = Culture;
            dbUser.FusionExportPath = FusionExportPath;
            dbUser.ValvaRoPassword = FuturaPlanPassword;
            dbUser.ValvaRoUsername = FuturaPlanUsername;
            dbUser.Logo = Logo == null ? null : Convert.FromBase64String(Logo);
            dbUser.ReportFooterText = ReportFooterText;

            if (dbUser.ResellerAddress == null)
                dbUser.ResellerAddress = new Address();
            dbUser.ResellerAddress.CopyDataFrom(ResellerAddress);

            // Null text fields become empty strings, and a null UnitDisplayFormat becomes
            // "{code}".
            dbUser.ResellerName = ResellerName ?? string.Empty;

            // The user's own reseller number, salesperson email, fax and name are restored. Copied
            // to a different user, they only fill in empty fields; an existing value is kept.
            if (!copyToDifferentUser || string.IsNullOrEmpty(dbUser.ResellerNumber))
                dbUser.ResellerNumber = ResellerNumber ?? string.Empty;
            if (!copyToDifferentUser || string.IsNullOrEmpty(dbUser.SalespersonEmail))
                dbUser.SalespersonEmail = SalespersonEmail ?? string.Empty;
            if (!copyToDifferentUser || string.IsNullOrEmpty(dbUser.SalespersonFax))
                dbUser.SalespersonFax = SalespersonFax ?? string.Empty;
            if (!copyToDifferentUser || string.IsNullOrEmpty(dbUser.SalespersonName))
                dbUser.SalespersonName = SalespersonName ?? string.Empty;

            dbUser.SalespersonPhone = SalespersonPhone ?? string.Empty;
            dbUser.UnitDisplayFormat = UnitDisplayFormat ?? "{code}";
            dbUser.IsDeactivated = IsDeactivated;
            // LastActivity is set one day before the current local time; importing at 10:00 sets
            // 10:00 of the previous day.
            dbUser.LastActivity = DateTime.Now - TimeSpan.FromDays(1);
        }

        /// <summary>
        /// Settings are merged into the existing collections: entries are added or updated, never
        /// removed. New rows come from the supplied factories and get a fresh Guid.
        /// </summary>
        internal void CopyUserSettings(User dbUser, IEnumerable<GeneralText> allGeneralTexts, Func<UserSetting> createUserSetting, Func<ReportSpecificValue> createReportSpecificValue)
        {
            foreach (var userSetting in UserSettings.Where(o => o.IsSingle).ToList())
            {
                // Single settings match by Key alone; SingleOrDefault throws if the database user
                // already holds two single settings with that key.
                var myUserSetting = dbUser.UserSetting.SingleOrDefault(o => o.Key == userSetting.Key);
                if (myUserSetting == null)
                {
                    myUserSetting = createUserSetting();
                    myUserSetting.Id = Guid.NewGuid();
                    dbUser.UserSetting.Add(myUserSetting);
                }
                myUserSetting.IsSingle = userSetting.IsSingle;
                myUserSetting.Key = userSetting.Key;
                myUserSetting.Value = userSetting.Value;
            }

            // The snapshot is taken before the loop, so rows added inside it are never matched
            // again. Multi-valued settings match on Key and Value: exported (Colors, red) twice
            // against no stored rows adds two rows, while against one stored (Colors, red) row
            // both entries match that row and rewrite it with equal values, adding nothing.
            var dbMultiUserSettings = dbUser.UserSetting.Where(o => !o.IsSingle).ToList();
            // Grouping by Key and flattening again only orders the entries by the first appearance
            // of each key; no entry is dropped.
            foreach (var userCollectionSetting in UserSettings.Where(o => !o.IsSingle).GroupBy(o => o.Key).ToList().SelectMany(o => o))
            {
                var myUserSettings =
                    dbMultiUserSettings.Where(o => o.Key == userCollectionSetting.Key && o.Value == userCollectionSetting.Value).ToList();
                if (myUserSettings.Count == 0)
                {
                    var myUserSetting = createUserSetting();
                    myUserSetting.Id = Guid.NewGuid();
                    dbUser.UserSetting.Add(myUserSetting);
                    myUserSettings.Add(myUserSetting);
                }

                foreach (var myUserSetting in myUserSettings)
                {
                    myUserSetting.IsSingle = userCollectionSetting.IsSingle;
                    myUserSetting.Key = userCollectionSetting.Key;
                    myUserSetting.Value = userCollectionSetting.Value;
                }
            }

            foreach (var transactionReportSetting in DefaultTransactionReportSettings)
            {
                // Report values are identified by Key together with ReportGuid.
                var dbSetting = dbUser.DefaultReportSpecificValues.SingleOrDefault(o => o.Key == transactionReportSetting.Key && o.ReportGuid == transactionReportSetting.ReportGuid);
                if (dbSetting == null)
                {
                    dbSetting = createReportSpecificValue();
                    dbSetting.Id = Guid.NewGuid();
                    dbUser.DefaultReportSpecificValues.Add(dbSetting);
                }

                dbSetting.Key = transactionReportSetting.Key;
                dbSetting.ReportGuid = transactionReportSetting.ReportGuid;
                dbSetting.Value = transactionReportSetting.Value;
            }

            foreach (var generalTextValue in GeneralTextValues)
            {
                // Only general texts with user scope are considered; an exported value whose
                // number has none is skipped.
                var generalText = allGeneralTexts.FirstOrDefault(o => o.Scope == (byte) GeneralTextScope.User && o.Number == generalTextValue.GeneralTextNumber);
                if (generalText != null)
                {
                    // The existing value is found by general text number alone.
                    var value = dbUser.UserGeneralTextValues.FirstOrDefault(o => o.GeneralText.Number == generalTextValue.GeneralTextNumber);

                    if (value == null)
                    {
                        // A new value is linked to both the general text and the user.
                        value = new UserGeneralTextValue { Id = Guid.NewGuid(), GeneralText = generalText, User = dbUser };
                        dbUser.UserGeneralTextValues.Add(value);
                    }

                    value.Value = generalTextValue.Value;
                }
            }
        }
        
        //property required to show the user's name when added to a list in the user settings
        [System.Xml.Serialization.XmlAttribute]
        public string UserName { get; set; }

        /// <summary>
        /// Holds the stored password hash, which is written back unchanged.
        /// </summary>
        public string Password { get; set; }

        public string Culture { get; set; }
        public string FusionExportPath { get; set; }
        /// <summary>
        /// These two map to the user's ValvaRoUsername and ValvaRoPassword in both directions.
        /// </summary>
        public string FuturaPlanUsername { get; set; }
        public string FuturaPlanPassword { get; set; }

        public string Logo { get; set; }
        public bool IsDeactivated { get; set; }

        public Address ResellerAddress { get; set; }

        public string ResellerName { get; set; }
        public string ResellerNumber { get; set; }
        public string SalespersonEmail { get; set; }
        public string SalespersonFax { get; set; }
        public long NextTransactionNumber { get; set; }
        public string UnitDisplayFormat { get; set; }
        public string SalespersonPhone { get; set; }
        public string SalespersonName { get; set; }

        public long NumberRangeStart { get; set; }
        public long NumberRangeEnd { get; set; }
        public string ReportFooterText { get; set; }

        /// <summary>
        /// Each entry is written as a UserSetting element inside the UserSettings array.
        /// </summary>
        [System.Xml.Serialization.XmlArray]
        [System.Xml.Serialization.XmlArrayItem("UserSetting")]
        public List<ExportedUserSetting> UserSettings { get; set; }
        [System.Xml.Serialization.XmlArray]
        [System.Xml.Serialization.XmlArrayItem("UserTransactionReportSetting")]
        public List<ExportedUserTransactionReportSetting> DefaultTransactionReportSettings { get; set; }
        public List<ExportedGeneralTextValue> GeneralTextValues { get; set; }

        /// <summary>
        /// Group is left out of the XML; only GroupId is written and later resolved through the
        /// group map.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IUserGroup Group { get; set; }
        public Guid GroupId { get; set; }
    }
}
