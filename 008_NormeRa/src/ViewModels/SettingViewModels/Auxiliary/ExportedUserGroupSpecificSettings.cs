using System;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    /// <summary>
    /// The group is identified by name only when exported, not by id.
    /// </summary>
    [Serializable]
    public class ExportedUserGroupSpecificSettings
    {
        public ExportedUserGroupSpecificSettings() { }

        public ExportedUserGroupSpecificSettings(UserGroupSpecificGroupSettings groupSettings)
        {
            UserGroupName = groupSettings.UserGroup.Name;
            // PriceModifiers is assigned as the same reference, not as a copy.
            PriceModifiers = groupSettings.PriceModifiers;
        }
        
        //property required to show the user group's name when added to a list in the user settings
        [System.Xml.Serialization.XmlAttribute]
        public string UserGroupName { get; set; }
        
        public PriceModifiers PriceModifiers { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public int Order { get; set; }

        public Guid? ParentGroup { get; set; }
    }
}
