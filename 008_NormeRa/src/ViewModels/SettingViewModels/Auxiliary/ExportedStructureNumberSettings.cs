/*
 * Flattened copy of one StructureNumberSettings for export. Defaults, order and pricing code are
 * copied as they are, the four PriceModifiers values are lifted into separate properties, and the
 * related Group and FusionCatalogue are reduced to identifiers. Every property is nullable and has
 * no XmlAttribute, so each one is written as an element.
 */
using System;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    [Serializable()]
    public class ExportedStructureNumberSettings
    {
        public ExportedStructureNumberSettings()
        {
        }

        public ExportedStructureNumberSettings(StructureNumberSettings structureNumberSettings)
        {
            DefaultShowCode = structureNumberSettings.DefaultShowCode;
            DefaultPrinted = structureNumberSettings.DefaultPrinted;
            DefaultRemoved = structureNumberSettings.DefaultRemoved;
            IgnoreOnImport = structureNumberSettings.IgnoreOnImport;
            Order = structureNumberSettings.Order;
            PricingTypeCode = structureNumberSettings.PricingTypeCode;
            // The PriceModifiers values are flattened one by one: FactoryDiscount1 maps to
            // FactoryDiscountPercent, FactoryDiscount2 to FactoryDiscountPercent2, and so on.
            FactoryDiscountPercent = structureNumberSettings.PriceModifiers.FactoryDiscount1;
            FactoryDiscountPercent2 = structureNumberSettings.PriceModifiers.FactoryDiscount2;
            FactoryDiscountPercent3 = structureNumberSettings.PriceModifiers.FactoryDiscount3;
            SellerMultiplier = structureNumberSettings.PriceModifiers.SellerMultiplier;
            // Only the group's Id is kept. Settings with no group export null.
            GroupId = structureNumberSettings.Group == null ? null : (Guid?)structureNumberSettings.Group.Id;
            // The catalogue is referred to by its FusionId number, not by its Guid Id, and a
            // missing catalogue gives null.
            FusionCatalogue = structureNumberSettings.FusionCatalogue == null ? null : (int?)structureNumberSettings.FusionCatalogue.FusionId;
            SupplierId = structureNumberSettings.SupplierId;
        }
        public Guid? SupplierId { get; set; }
        public bool? DefaultShowCode { get; set; }
        public bool? DefaultRemoved { get; set; }
        public bool? DefaultPrinted { get; set; }
        public int? Order { get; set; }
        public bool? IgnoreOnImport { get; set; }
        public int? PricingTypeCode { get; set; }
        public double? FactoryDiscountPercent { get; set; }
        public double? FactoryDiscountPercent2 { get; set; }
        public double? FactoryDiscountPercent3 { get; set; }
        public double? SellerMultiplier { get; set; }
        public Guid? GroupId { get; set; }
        public int? FusionCatalogue { set; get; }
    }
}
