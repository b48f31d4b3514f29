/*
 * Carries a user group's id, name, privilege keys and general text values for XML export, and
 * writes them back onto a database group on import. Privileges are stored only by key and matched
 * against the privileges passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    [Serializable]
    public class ExportedUserGroup
    {
        public ExportedUserGroup() { }

        public ExportedUserGroup(UserGroup userGroup)
        {
            Id = userGroup.Id;
            Name = userGroup.Name;
            Privileges = userGroup.Privileges.Select(o => o.Key).ToList();
            GeneralTextValues = userGroup.UserGroupGeneralTextValues.Select(o => new ExportedGeneralTextValue(o)).ToList();
        }

        /// <summary>
        /// Merges rather than replaces: the name is overwritten, but privileges and general text
        /// values are only added or updated, so existing ones the export lacks stay in place.
        /// </summary>
        internal static void CopyUserGroupProperties(ExportedUserGroup userGroup, UserGroup dbGroup, IEnumerable<UserPrivilege> privileges, IEnumerable<GeneralText> allGeneralTexts)
        {
            dbGroup.Name = userGroup.Name;
            foreach (var privilege in userGroup.Privileges)
            {
                // A key with no matching privilege is skipped, and one already on the group is not
                // added twice; SingleOrDefault throws if two privileges share the key.
                var dbPrivilege = privileges.SingleOrDefault(o => o.Key == privilege);
                if (dbPrivilege != null && !dbGroup.Privileges.Any(o => o.Key == privilege))
                    dbGroup.Privileges.Add(dbPrivilege);
            }

            foreach (var generalTextValue in userGroup.GeneralTextValues)
            {
                // Only texts with user group scope count; values without one are skipped.
                var generalText = allGeneralTexts.FirstOrDefault(o => o.Scope == (byte)GeneralTextScope.UserGroup && o.Number == generalTextValue.GeneralTextNumber);
                if (generalText != null)
                {
                    var value = dbGroup.UserGroupGeneralTextValues.FirstOrDefault(o => o.GeneralText.Number == generalTextValue.GeneralTextNumber);

                    if (value == null)
                    {
                        value = new UserGroupGeneralTextValue { Id = Guid.NewGuid(), GeneralText = generalText, UserGroup = dbGroup };
                        dbGroup.UserGroupGeneralTextValues.Add(value);
                    }

                    value.Value = generalTextValue.Value;
                }
            }
        }

        public List<string> Privileges { get; set; }
        public List<ExportedGeneralTextValue> GeneralTextValues { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public Guid Id { get; set; }
    }
}
