/*
 * Holds one text value for XML, with IsDefault written as an attribute.
 */
namespace NormeRa.ViewModels.SettingViewModels.Auxiliary {
    public class ExportedGeneralTextDefaultValue {
        [System.Xml.Serialization.XmlAttribute]
        public bool IsDefault { get; set; }

        public string Value { get; set; }
    }
}
