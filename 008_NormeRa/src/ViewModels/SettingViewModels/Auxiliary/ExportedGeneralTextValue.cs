/*
 * Exports a general text value for XML by its text number and its value; the parameterless
 * constructor serves deserialization.
 */
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary {
    [System.Serializable]
    public class ExportedGeneralTextValue {
        [System.Xml.Serialization.XmlAttribute]
        public int GeneralTextNumber { get; set; }
        public string Value { get; set; }

        public ExportedGeneralTextValue() { }

        public ExportedGeneralTextValue(IGeneralTextValue generalTextValue) {
            // Only the number is kept, not the GeneralText object.
            GeneralTextNumber = generalTextValue.GeneralText.Number;
            Value = generalTextValue.Value;
        }
    }
}
