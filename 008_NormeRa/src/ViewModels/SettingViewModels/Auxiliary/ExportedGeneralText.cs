/*
 * Moves a general text definition between the database object and XML. The constructor flattens a
 * GeneralText, including its possible values and which of them is the default.
 * CopyGeneralTextProperties writes an imported copy back onto a database GeneralText. Field type
 * and scope travel as their numeric codes (TypeInt and ScopeByte) and are written back to Type and
 * Scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    [Serializable()]
    public class ExportedGeneralText
    {
        public ExportedGeneralText()
        {
        }

        public ExportedGeneralText(GeneralText generalText)
        {
            Number = generalText.Number;
            Name = generalText.Name;
            EditableInUnions = generalText.EditableInUnions;
            Order = generalText.Order;
            ShowOnMainTab = generalText.ShowOnMainTab;
            Type = generalText.FieldType.TypeInt;
            Scope = generalText.FieldScope.ScopeByte;

            // Each possible value becomes one entry, and IsDefault is set for the entry whose
            // object compares equal with == to GeneralTextDefaultValue.
            Values = generalText.GeneralTextPossibleValues.Select(o => new ExportedGeneralTextDefaultValue { IsDefault = o == generalText.GeneralTextDefaultValue, Value = o.Value }).ToList();
        }

        internal static void CopyGeneralTextProperties(ExportedGeneralText exportedGeneralText, GeneralText dbGeneralText)
        {
            dbGeneralText.Number = exportedGeneralText.Number;
            dbGeneralText.Name = exportedGeneralText.Name;
            dbGeneralText.Order = exportedGeneralText.Order;
            dbGeneralText.ShowOnMainTab = exportedGeneralText.ShowOnMainTab;
            dbGeneralText.EditableInUnions = exportedGeneralText.EditableInUnions;
            dbGeneralText.Type = exportedGeneralText.Type;
            dbGeneralText.Scope = exportedGeneralText.Scope;

            // When Values is null, the existing possible values and the default are left
            // unchanged.
            if (exportedGeneralText.Values != null)
            {
                foreach (ExportedGeneralTextDefaultValue value in exportedGeneralText.Values)
                {
                    // Values are matched by their text, and SingleOrDefault throws if the database
                    // text already holds two possible values with the same text.
                    GeneralTextPossibleValue possibleValue = dbGeneralText.GeneralTextPossibleValues.SingleOrDefault(o => o.Value == value.Value);

                    if (possibleValue == null)
                    {
                        // An imported value with no match is created with a fresh Guid and linked
                        // to the text through its GeneralText reference. Database values that are
                        // missing from the import are never removed by this method.
                        possibleValue = GeneralTextPossibleValue.CreateGeneralTextPossibleValue(Guid.NewGuid(), value.Value);
                        possibleValue.GeneralText = dbGeneralText;
                    }

                    // If several entries are marked IsDefault, the last one wins. If none is
                    // marked, the previous default stays.
                    if (value.IsDefault)
                    {
                        dbGeneralText.GeneralTextDefaultValue = possibleValue;
                    }
                }
            }
        }

        [XmlAttribute]
        public bool EditableInUnions { get; set; }

        [XmlAttribute]
        public int Number { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public int Order { get; set; }

        [XmlAttribute]
        public bool ShowOnMainTab { get; set; }

        [XmlAttribute]
        public int Type { get; set; }

        [XmlAttribute]
        public byte Scope { get; set; }

        public List<ExportedGeneralTextDefaultValue> Values { get; set; }
    }
}
