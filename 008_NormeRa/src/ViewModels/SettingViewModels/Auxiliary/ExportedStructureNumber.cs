/*
 * Export form of a structure number: its name and number are written as XML attributes, followed
 * by one ExportedStructureNumberSettings for each StructureNumberSettings entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeRa.PelviVan.Data;
using System.Xml.Serialization;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    // Separate class and not anonymous type to simplify (de)serialization.
    [Serializable()]
    public class ExportedStructureNumber
    {
        public ExportedStructureNumber()
        {
        }

        public ExportedStructureNumber(StructureNumber structureNumber)
        {
            this.Name = structureNumber.Name;
            this.Number = structureNumber.Number;
            this.Settings = structureNumber.StructureNumberSettings.Select(o => new ExportedStructureNumberSettings(o)).ToList();
        }
        [XmlAttribute]
        public string Name { set; get; }
        [XmlAttribute]
        public int Number { set; get; }
        /// <summary>
        /// The list is written as a wrapping element named Settings, and each item inside it is
        /// also named Settings.
        /// </summary>
        [XmlArray(), XmlArrayItem("Settings")]
        public List<ExportedStructureNumberSettings> Settings { set; get; }
    }
}
