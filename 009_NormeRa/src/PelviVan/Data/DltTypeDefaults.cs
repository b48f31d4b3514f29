/*
 * Groups a set of DLTType records into one shared entity that transactions and units can
 * reference. DeleteIfNeeded removes it, with its types and their colours, only when no other
 * transaction still uses it. FindDltType matches an XML DLTTypeType against the stored types. The
 * two GetHash overloads turn stored entities and XML types into lines with the same field order
 * and reduce them to a SHA-256 hex fingerprint, which is kept in Hash. Clone copies the types
 * under a new Id.
 */
namespace NormeRa.PelviVan.Data
{
    using NormeRa.PelviVan.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml.Serialization;

    
    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="DltTypeDefaults")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class DltTypeDefaults : EntityObject
    {
        /// <summary>
        /// Marks this entity, every DLTType in it and every colour of those types for deletion, but
        /// only if all linked transactions and all units' transactions have the given id. It makes
        /// no call that saves the context.
        /// </summary>
        public void DeleteIfNeeded(ISalesDataContext context, Guid transactionID)
        {
            // If the DltTypeDefaults is related to another transaction it cannot be deleted
            if (Transactions.Where(x => transactionID != x.Id).Any()) return;

            // If the DltTypeDefaults is related to a unit not part of the transaction it cannot be deleted
            if (Units.Where(x => transactionID != x.Transaction.Id).Any()) return;

            // Delete all DLTType from context. This makes sure to delete DLTTypes sitting in cache
            foreach (DLTType type in DLTTypes.ToList())
            {
                // ToList copies each collection first, because deleting an entity can remove it
                // from the EntityCollection being enumerated. Colours are deleted before the type
                // that owns them.
                type.Colors.ToList().ForEach(x => context.DeleteObject(x));
                context.DeleteObject(type);
            }

            // Deleted last, after all of its children have been marked.
            context.DeleteObject(this);
        }

        /// <summary>
        /// Returns the first stored type whose id, description, entry id, entry name and colour
        /// list all equal the XML type's, or null.
        /// </summary>
        public DLTType FindDltType(DLTTypeType xmlDltType)
        {
            foreach (DLTType type in DLTTypes)
            {
                // An exception thrown while comparing one type, such as a null entry, skips that
                // type and moves on to the next.
                try
                {
                    // The colour count test counts an XML type without a colour list as having
                    // no colours, in step with the null check below.
                    if (type.DLTTypeId == xmlDltType.Id &&
                        type.Description == xmlDltType.Description &&
                        type.DLTEntry.Id == xmlDltType.DLTEntry.Id &&
                        type.DLTEntry.Name == xmlDltType.DLTEntry.Value &&
                        type.Colors.Count == (xmlDltType.Colours == null || xmlDltType.Colours.Colour == null ? 0 : xmlDltType.Colours.Colour.Length))

                    {
                        // Colours are reduced to "name|type" strings on both sides, so the XML
                        // Value is compared with the entity's Name.
                        List<string> xmlColors;
                        if (xmlDltType.Colours == null || xmlDltType.Colours.Colour == null)
                        {
                            xmlColors = new List<string>();
                        }
                        else
                        {
                            xmlColors = xmlDltType.Colours.Colour.Select(color => String.Join("|", color.Value, color.Type)).ToList();
                        }

                        List<string> typeColors = type.Colors.Select(color => String.Join("|", color.Name, color.Type)).ToList();

                        // SequenceEqual is order-sensitive. XML colours [Red|A, Blue|B] do not
                        // match stored [Blue|B, Red|A], even though the count check above passed.
                        if (!xmlColors.SequenceEqual(typeColors))
                        {
                            continue;
                        }

                        return type;
                    }
                }
                catch
                {
                   
                }
            }

            // Also reached when DLTTypes is empty or every comparison threw.
            return null;
        }
        
        /// <summary>
        /// Builds one line per type, sorts those lines, follows each with its colours' lines
        /// sorted, joins everything with newlines, and returns the SHA-256 of the UTF-8 text.
        /// </summary>
        public static string GetHash(DltTypeDefaults dltTypeDefaults)
        {
            // Pairs each type with its line so that its colours can still be reached after sorting
            // by the line.
            Dictionary<DLTType, string> typeToStringList = new Dictionary<DLTType, string>();
            foreach (DLTType dltType in dltTypeDefaults.DLTTypes)
            {
                // For example, type 5 "Frame" with entry 2 "Std" that is part of the price table
                // gives "5|Frame|2|Std|1".
                typeToStringList.Add(dltType, String.Join("|", dltType.DLTTypeId, dltType.Description, dltType.DLTEntry.Id, dltType.DLTEntry.Name, dltType.PartOfPriceTable ? 1 : 0));
            }

            List<string> result = new List<string>();
            // Sorting by the line text makes the result independent of the order of DLTTypes.
            foreach (KeyValuePair<DLTType, string> type in typeToStringList.OrderBy(o => o.Value))
            {
                result.Add(type.Value);

                List<string> colorStrings = type.Key.Colors.Select(color => String.Join("|", color.FusionId, color.Name, color.Type, color.Index)).ToList();
                // Colour lines are sorted too, so colour order does not change the hash, unlike in
                // FindDltType.
                result.AddRange(colorStrings.OrderBy(o => o));
            }

            // Lines are joined with Environment.NewLine, so the hashed text uses the running
            // platform's line ending.
            string concat = string.Join(Environment.NewLine, result);
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(concat)))
            {
                SHA256Managed hashstring = new SHA256Managed();
                byte[] hash = hashstring.ComputeHash(ms);
                // BitConverter gives "AB-CD-…". Removing the dashes leaves 64 uppercase hex
                // characters for the 32-byte hash.
                return BitConverter.ToString(hash).Replace("-", String.Empty);
            }
        }

        /// <summary>
        /// Same text layout as the entity overload, built from XML fields: Id for DLTTypeId,
        /// DLTEntry.Value for the entry name, and colour Id and Value for FusionId and Name.
        /// </summary>
        public static string GetHash(IEnumerable<DLTTypeType> dltTypeDefaults)
        {
            Dictionary<DLTTypeType, string> typeToStringList = new Dictionary<DLTTypeType, string>();
            foreach (DLTTypeType dltTypeType in dltTypeDefaults)
            {
                typeToStringList.Add(dltTypeType, String.Join("|", dltTypeType.Id, dltTypeType.Description, dltTypeType.DLTEntry.Id, dltTypeType.DLTEntry.Value, dltTypeType.PartOfPriceTable ? 1 : 0));
            }

            List<string> result = new List<string>();
            foreach (KeyValuePair<DLTTypeType, string> type in typeToStringList.OrderBy(o => o.Value))
            {
                result.Add(type.Value);

                // A missing colour list adds no colour lines, just as the entity overload does for
                // a type without colours.
                List<string> colorStrings = type.Key.Colours != null && type.Key.Colours.Colour != null 
                    ? type.Key.Colours.Colour.Select(color => String.Join("|", color.Id, color.Value, color.Type, color.Index)).ToList()
                    : new List<string>();
                result.AddRange(colorStrings.OrderBy(o => o));
            }

            string concat = string.Join(Environment.NewLine, result);
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(concat)))
            {
                SHA256Managed hashstring = new SHA256Managed();
                byte[] hash = hashstring.ComputeHash(ms);
                return BitConverter.ToString(hash).Replace("-", String.Empty);
            }
        }

        /// <summary>
        /// The copy gets a fresh Id, the same Hash, and a Clone of each type. Units and
        /// Transactions are not copied, and the copy is not added to any context here.
        /// </summary>
        public DltTypeDefaults Clone()
        {
            var newDltDefaults = new DltTypeDefaults();
            newDltDefaults.Id = Guid.NewGuid();
            newDltDefaults.Hash = Hash;
            foreach (DLTType dltType in DLTTypes)
            {
                newDltDefaults.DLTTypes.Add(dltType.Clone());
            }
            return newDltDefaults;
        }
        
        /// <summary>
        /// Create a new DltTypeDefaults object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="hash">Initial value of the Hash property.</param>
        public static DltTypeDefaults CreateDltTypeDefaults(global::System.Guid id, string hash)
        {
            DltTypeDefaults dltTypeDefaults = new DltTypeDefaults();
            dltTypeDefaults.Id = id;
            dltTypeDefaults.Hash = hash;
            return dltTypeDefaults;
        }
        #region Primitive Properties
    	
        /// <summary>
        /// Entity key. The setter raises change notifications only when the value actually changes.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid Id
        {
            get
            {
                return _Id;
            }
            set
            {
                if (_Id != value)
                {
                    OnIdChanging(value);
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                    OnIdChanged();
                }
            }
        }
        private global::System.Guid _Id;
        partial void OnIdChanging(global::System.Guid value);
        partial void OnIdChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Hash
        {
            get
            {
                return _Hash;
            }
            set
            {
                OnHashChanging(value);
                ReportPropertyChanging("Hash");
                // SetValidValue with isNullable false throws when Hash is set to null.
                _Hash = StructuralObject.SetValidValue(value, false, "Hash");
                ReportPropertyChanged("Hash");
                OnHashChanged();
            }
        }
        private string _Hash;
        partial void OnHashChanging(string value);
        partial void OnHashChanged();

        #endregion

    
        #region Navigation Properties

        /// <summary>
        /// Types owned by this grouping. As in the other navigation setters, assigning null is
        /// ignored and leaves the collection as it was.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "DltTypeDefaultsDLTType", "DLTType")]
        public EntityCollection<DLTType> DLTTypes
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<DLTType>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsDLTType", "DLTType");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<DLTType>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsDLTType", "DLTType", value);
                }
            }
        }


        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "DltTypeDefaultsUnit", "Unit")]
        public EntityCollection<Unit> Units
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Unit>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsUnit", "Unit");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Unit>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsUnit", "Unit", value);
                }
            }
        }


        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "DltTypeDefaultsTransaction", "Transaction")]
        public EntityCollection<Transaction> Transactions
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Transaction>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsTransaction", "Transaction");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Transaction>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsTransaction", "Transaction", value);
                }
            }
        }

        #endregion

    }
}
