/*
 * Carries one default report value; ReportGuid and Key, which together identify it on import, are
 * written as attributes and Value as a child element.
 */
using System;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public class ExportedUserTransactionReportSetting
    {
        public ExportedUserTransactionReportSetting()
        {
        }

        public ExportedUserTransactionReportSetting(ReportSpecificValue o)
        {
            ReportGuid = o.ReportGuid;
            Key = o.Key;
            Value = o.Value;
        }

        [System.Xml.Serialization.XmlAttribute]
        public Guid ReportGuid { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
