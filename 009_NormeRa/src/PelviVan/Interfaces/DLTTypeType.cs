using System;
using System.Xml.Serialization;

namespace NormeRa.PelviVan.Interfaces
{
    /// <summary>
    /// A DLT type as the Fusion order file writes it (DLTTypeDefaults/DLTType and Unit/DLTType):
    /// &lt;DLTType Id Index Description [PartOfPriceTable]&gt;&lt;DLTEntry Id&gt;name&lt;/DLTEntry&gt;
    /// &lt;Colours&gt;&lt;Colour Index Id Type&gt;name&lt;/Colour&gt;&lt;/Colours&gt;&lt;/DLTType&gt;.
    /// </summary>
    [Serializable]
    public class DLTTypeType
    {
        [XmlElement("DLTEntry")]
        public DLTTypeTypeDLTEntry DLTEntry { get; set; }

        [XmlElement("Colours")]
        public DLTTypeTypeColours Colours { get; set; }

        [XmlAttribute("Id")]
        public int Id { get; set; }

        [XmlAttribute("Description")]
        public string Description { get; set; }

        /// <summary>
        /// Written only when true, so a missing attribute reads as false.
        /// </summary>
        [XmlAttribute("PartOfPriceTable")]
        public bool PartOfPriceTable { get; set; }
    }

    [Serializable]
    public class DLTTypeTypeDLTEntry
    {
        [XmlAttribute("Id")]
        public int Id { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class DLTTypeTypeColours
    {
        [XmlElement("Colour")]
        public DLTTypeTypeColoursColour[] Colour { get; set; }
    }

    [Serializable]
    public class DLTTypeTypeColoursColour
    {
        [XmlAttribute("Index")]
        public int Index { get; set; }

        [XmlAttribute("Id")]
        public int Id { get; set; }

        [XmlAttribute("Type")]
        public string Type { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
