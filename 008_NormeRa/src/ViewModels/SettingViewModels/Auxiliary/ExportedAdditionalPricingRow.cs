/*
 * Flat XML form of an additional pricing row. The second constructor copies the row's values in,
 * and XmlSerializer rebuilds instances through the parameterless one. Most scalars are written as
 * XML attributes, while VatPercent and PythonScript have no XmlAttribute and so become child
 * elements.
 */
using System;
using System.Xml.Serialization;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    [Serializable()]
    public class ExportedAdditionalPricingRow
    {
        /// <summary>
        /// XmlSerializer creates instances through a public parameterless constructor, so this one
        /// must stay.
        /// </summary>
        public ExportedAdditionalPricingRow()
        {
        }

        public ExportedAdditionalPricingRow(AdditionalPricingRow additionalPricingRow)
        {
            Name = additionalPricingRow.Name;
            DefaultPrice = additionalPricingRow.DefaultPrice;
            PercentCalculationBase = additionalPricingRow.PercentCalculationBase;
            VatPercent = additionalPricingRow.VatPercent;
            IsEnabled = additionalPricingRow.IsEnabled;
            IsLocked = additionalPricingRow.IsLocked;
            PythonScript = additionalPricingRow.PythonScript;
            // The row's numeric CalculationModeCode is stored here, so the exported value is a
            // plain int rather than an enum.
            CalculationMode = additionalPricingRow.CalculationModeCode;
            GroupScope = additionalPricingRow.GroupScope;
        }

        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public double DefaultPrice { get; set; }
        [XmlAttribute]
        public bool IsEnabled { get; set; }
        public double? VatPercent { get; set; }
        [XmlAttribute]
        public int PercentCalculationBase { get; set; }
        [XmlAttribute]
        public bool IsLocked { get; set; }
        public string PythonScript { get; set; }
        [XmlAttribute]
        public string GroupScope { get; set; }
        [XmlAttribute]
        public int CalculationMode { get; set; }
    }

}
