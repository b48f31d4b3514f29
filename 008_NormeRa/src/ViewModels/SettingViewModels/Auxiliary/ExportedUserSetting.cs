/*
 * Carries one user setting as the XML attributes Key, Value and IsSingle;
 * ExportedUser.CopyUserSettings matches single settings by Key and multi-valued ones by Key and
 * Value.
 */
using System;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    [Serializable]
    public class ExportedUserSetting
    {
        public ExportedUserSetting() { }

        public ExportedUserSetting(UserSetting userSetting)
        {
            Key = userSetting.Key;
            Value = userSetting.Value;
            IsSingle = userSetting.IsSingle;
        }

        [System.Xml.Serialization.XmlAttribute]
        public string Key { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Value { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public bool IsSingle { get; set; }
    }
}
