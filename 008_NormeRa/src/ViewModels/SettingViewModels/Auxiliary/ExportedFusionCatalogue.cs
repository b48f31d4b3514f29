/*
 * Converts a FusionCatalogue into a shape XmlSerializer can write. FusionId and Name are written
 * as XML attributes and SupplierId as a child element. The empty constructor lets the serializer
 * create instances when reading.
 */
using System;
using System.Xml.Serialization;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    [Serializable]
    public class ExportedFusionCatalogue
    {
        public ExportedFusionCatalogue()
        {
        }

        public ExportedFusionCatalogue(FusionCatalogue fusionCatalogue)
        {
            this.FusionId = fusionCatalogue.FusionId;
            this.Name = fusionCatalogue.Name;
            this.SupplierId = fusionCatalogue.SupplierId;
        }

        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public int FusionId { get; set; }
        public Guid? SupplierId { get; set; }

    }
}
