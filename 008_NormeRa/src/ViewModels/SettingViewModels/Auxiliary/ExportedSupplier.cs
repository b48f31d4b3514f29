using System;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    /// <summary>
    /// Export form of a supplier setting. The password is copied as stored in the supplier.
    /// </summary>
    public class ExportedSupplier
    {
        public ExportedSupplier() { }

        public ExportedSupplier(Supplier supplier)
        {
            Id = supplier.Id;
            Name = supplier.Name;
            ServiceUrl = supplier.ServiceUrl;
            IsDefault = supplier.IsDefault;
            SupplierTypeCode = supplier.SupplierTypeCode;
            // The delivery address type is exported as its short value.
            DeliveryAddressType = (short)supplier.DeliveryAddressType;
            Username = supplier.Username;
            Password = supplier.Password;
            UseCurrentUserCredentials = supplier.UseCurrentUserCredentials;
            ResellerNumber = supplier.ResellerNumber;
            EnableSecurity = supplier.EnableSecurity;
        }

        /// <summary>Guid identifier</summary>
        public Guid Id { get; set; }

        /// <summary>Login for the Konektor.</summary>
        public string Username { get; set; }

        /// <summary>Password for the Konektor.</summary>
        public string Password { get; set; }

        /// <summary>Use current user's credentials.</summary>
        public bool UseCurrentUserCredentials { get; set; }

        /// <summary>Marks supplier as default one</summary>
        public bool IsDefault { get; set; }

        /// <summary>Defines the type of the supplier's service</summary>
        public short SupplierTypeCode { get; set; }

        /// <summary>Defines the type of the supplier's delivery</summary>
        public short DeliveryAddressType { get; set;}

        public string ServiceUrl { get; set; }

        public string Name { get; set; }
        
        public string ResellerNumber { get; set; }

        public bool EnableSecurity { get; set; }
    }
}
