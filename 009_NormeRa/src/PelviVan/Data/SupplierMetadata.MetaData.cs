/*
 * Adds display and copy helpers to the SupplierMetadata entity. Display gives a translated label
 * for the sending-terms key and the raw key for any other. Clone attaches its copy to the same
 * supplier, while ArchiveClone pairs its copy with an archived copy of the supplier.
 */
using System;
using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data
{
    public partial class SupplierMetadata
    {
        public const string SendingTermsKey = "sending_terms";

        public string Display
        {
            get
            {
                if (Key == SendingTermsKey)
                {
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.SupplierMetadata.SendingTerms", "Text", "Sending terms");
                }
                
                return Key;
            }
        }

        public SupplierMetadata Clone()
        {
            // The copy points at the same Supplier entity, so it joins that supplier's
            // SupplierMetadata collection next to the original.
            return new SupplierMetadata
            {
                Id = Guid.NewGuid(),
                Key = this.Key,
                Value = this.Value,
                Supplier = this.Supplier
            };
        }

        public SupplierMetadata ArchiveClone()
        {
            // A null supplier stays null. Otherwise every call creates a separate supplier copy
            // with its own new Id.
            return new SupplierMetadata
            {
                Id = Guid.NewGuid(),
                Key = this.Key,
                Value = this.Value,
                Supplier = (this.Supplier == null) ? null : this.Supplier.ArchiveClone()
            };
        }
    }
}
