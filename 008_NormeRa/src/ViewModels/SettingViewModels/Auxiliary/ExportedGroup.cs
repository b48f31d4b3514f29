/*
 * Serializable snapshot of a Group for export: its Id, name, order and price modifiers, plus one
 * ExportedUserGroupSpecificSettings per user-group-specific setting. The parent group is kept only
 * as its Guid, so the hierarchy is expressed through Id references.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    [Serializable()]
    public class ExportedGroup
    {
        public ExportedGroup()
        {
        }

        public ExportedGroup(Group group)
        {
            Id = group.Id;
            Name = group.Name;
            PriceModifiers = group.PriceModifiers;
            Order = group.Order;

            // A root group has no Parent, so ParentGroup stays null and is not written as an
            // attribute.
            ParentGroup = group.Parent == null ? null : (Guid?)group.Parent.Id;

            UserGroupSpecificSettings = group.UserGroupSpecificGroupSettings.Select(o => new ExportedUserGroupSpecificSettings(o)).ToList();
        }

        [XmlAttribute]
        public Guid Id { get; set; }
        public PriceModifiers PriceModifiers { get; set; }
        [XmlAttribute]
        public int Order { get; set; }

        public Guid? ParentGroup { get; set; }
        [XmlAttribute]
        public string Name { get; set; }

        public System.Collections.Generic.List<ExportedUserGroupSpecificSettings> UserGroupSpecificSettings { get; set; }
    }
}
