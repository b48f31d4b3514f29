/*
 * A stored file entity keyed by Guid, holding a content hash and the raw bytes and linked to the
 * transaction attachments that use it. ArchiveClone chooses which file a destination database
 * should use. That is either a file already stored there under the same hash or a new entity with
 * the same hash and bytes. The scalar properties report the change around each assignment, and the
 * attachments collection is reached through the relationship manager.
 */
namespace NormeRa.PelviVan.Data
{
    using System;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// A stored file (attachment or report image), kept once per content hash.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="DbFile")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class DbFile : EntityObject
    {
        /// <summary>
        /// Returns the destination's file with the same hash when there is one, so archived
        /// attachments share stored files like DbFileRepository.AddFile does; otherwise a copy of
        /// this file under a new key.
        /// </summary>
        /// <param name="existingFiles">The files of the destination database.</param>
        public DbFile ArchiveClone(IQueryable<DbFile> existingFiles)
        {
            // Copied into a local so the query captures only a string; using this entity's
            // property inside the expression would put an entity object into a LINQ to Entities
            // query, which cannot turn it into a parameter.
            var hash = Hash;
            // This runs as a query on the destination's files; a match is treated as the same
            // content, so equal hashes stand for equal bytes.
            var existingFile = existingFiles.FirstOrDefault(o => o.Hash == hash);
            if (existingFile != null)
            {
                // Returning the destination's own entity lets several archived attachments point
                // at one stored file instead of storing the bytes again.
                return existingFile;
            }

            // Data is read through its getter, which returns a copy of the array, so the new
            // entity does not share a byte array with this one; the copy also has a new key and no
            // attachments.
            return new DbFile
            {
                Id = Guid.NewGuid(),
                Hash = Hash,
                Data = Data
            };
        }

        #region Primitive Properties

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
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;

        /// <summary>
        /// SHA-256 of Data as 64 uppercase hexadecimal characters.
        /// </summary>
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
                ReportPropertyChanging("Hash");
                _Hash = StructuralObject.SetValidValue(value, false, "Hash");
                ReportPropertyChanged("Hash");
            }
        }
        private string _Hash;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public byte[] Data
        {
            get
            {
                // GetValidValue returns a copy of the stored bytes, so changing the returned array
                // does not change the entity.
                return StructuralObject.GetValidValue(_Data);
            }
            set
            {
                ReportPropertyChanging("Data");
                _Data = StructuralObject.SetValidValue(value, false, "Data");
                ReportPropertyChanged("Data");
            }
        }
        private byte[] _Data;

        #endregion

        #region Navigation Properties

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "DbFileTransactionAttachment", "TransactionAttachment")]
        public EntityCollection<TransactionAttachment> TransactionAttachments
        {
            get
            {
                // Every attachment that refers to this stored file through
                // DbFileTransactionAttachment.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<TransactionAttachment>("NormeRa.PelviVan.Data.Model.DbFileTransactionAttachment", "TransactionAttachment");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<TransactionAttachment>("NormeRa.PelviVan.Data.Model.DbFileTransactionAttachment", "TransactionAttachment", value);
                }
            }
        }

        #endregion
    }
}
