/*
 * Flattens an extra toolbar button and its variables into plain objects for XML export. The
 * constructors copy the display name, the script and each variable's names from the data entities,
 * and the parameterless constructors let XmlSerializer rebuild the objects on import. Variables
 * are written as one array element whose items are named Variable, with both names held as XML
 * attributes.
 */
using System.Linq;
using System.Xml.Serialization;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    [System.Serializable]
    public class ExportedExtraToolbarButton
    {
        public ExportedExtraToolbarButton() { }

        public ExportedExtraToolbarButton(ExtraToolbarButton extraToolbarButton)
        {
            DisplayName = extraToolbarButton.DisplayName;
            PythonScript = extraToolbarButton.PythonScript;
            // Each entity variable becomes its own exported copy, in the order of
            // ExtraToolbarButtonVariables.
            Variables = extraToolbarButton.ExtraToolbarButtonVariables.Select(o => new ExportedExtraToolbarButtonVariable(o)).ToList();
        }
        public string PythonScript { get; set; }
        public string DisplayName { get; set; }
        [XmlArray, XmlArrayItem("Variable")]
        public System.Collections.Generic.List<ExportedExtraToolbarButtonVariable> Variables { get; set; }
    }

    [System.Serializable]
    public class ExportedExtraToolbarButtonVariable
    {
        public ExportedExtraToolbarButtonVariable(){}
        public ExportedExtraToolbarButtonVariable(ExtraToolbarButtonVariable extraToolbarButtonVariable)
        {
            DisplayName = extraToolbarButtonVariable.DisplayName;
            PythonName = extraToolbarButtonVariable.PythonName;
        }
        [System.Xml.Serialization.XmlAttribute]
        public string PythonName { get; set; }
         [System.Xml.Serialization.XmlAttribute]
        public string DisplayName { get; set; }
    }
}
