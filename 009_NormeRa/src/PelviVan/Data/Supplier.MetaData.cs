/*
 * Adds behaviour to the Supplier entity that depends on its stored codes and flags.
 * SupplierTypeCode decides whether the supplier counts as active and which ISupplierImpl
 * GetImplementation builds. DeliveryAddressCode, read through the DeliveryAddressType wrapper,
 * picks where a report's delivery address comes from. UseCurrentUserCredentials picks whose
 * reseller number is used. ArchiveClone makes an unattached copy with a fresh Id.
 */
using System;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.UserManagement;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.ReportBasedSupplier;
using NormeRa.PelviVan.NormeRaService;
using IImplementation = NormeRa.PelviVan.NormeRaService.ISupplierImpl;

namespace NormeRa.PelviVan.Data
{
    public partial class Supplier
    {
        /// <summary>
        /// Name and ServiceUrl are non-nullable strings, so they start empty instead of null. Every
        /// object initializer that creates a Supplier runs this constructor first.
        /// </summary>
        public Supplier()
        {
            this.Name = string.Empty;
            this.ServiceUrl = string.Empty;
        }

        /// <summary>
        /// The FusionCatalogue links are cleared before the supplier itself is handed to
        /// DeleteObject, so no related entry still points at it.
        /// </summary>
        public static void Delete(Supplier supplier, ISalesDataContext context)
        {
            supplier.FusionCatalogue.Clear();
            context.DeleteObject(supplier);
        }

        public bool IsActiveSupplier()
        {
            switch (this.SupplierTypeCode)
            {
                case SupplierType.DisabledCode: return false;
                case SupplierType.ReportBasedCode: return true;
                // A service supplier is active only with a real URL. Null, empty, whitespace such
                // as "  ", or exactly "-" all give false.
                case SupplierType.NormeRaServiceCode: return !string.IsNullOrWhiteSpace(this.ServiceUrl) && this.ServiceUrl != "-";
                default: throw new InvalidOperationException("Unknown supplier type: {0}".FormatEx(this.SupplierTypeCode));
            }
        }

        public IImplementation GetImplementation(IUser loggedInUser)
        {
            // Each call builds a new implementation object, and only the service variant receives
            // the user. Unknown codes throw here as well.
            switch (this.SupplierTypeCode)
            {
                case SupplierType.DisabledCode: return new DisabledSupplierImpl(this);
                case SupplierType.ReportBasedCode: return new ReportBasedSupplierImpl(this);
                case SupplierType.NormeRaServiceCode: return new NormeRaServiceSupplierImpl(this, loggedInUser);
                default: throw new InvalidOperationException("Unknown supplier type: {0}".FormatEx(this.SupplierTypeCode));
            }
        }

        public string GetCalculatedResellerNumber()
        {
            // The cast throws InvalidCastException if the logged-in user is not a User.
            User currentUser = (User)Services.Get<ILoginService>().LoggedInUser;
            return GetCalculatedResellerNumber(currentUser);
        }

        public string GetCalculatedResellerNumber(User currentUser)
        {
            // currentUser is read only when the flag is true, so a null user works when the flag
            // is false.
            if (!this.UseCurrentUserCredentials)
            {
                return this.ResellerNumber;
            }
            else
            {
                return currentUser.ResellerNumber;
            }
        }

        #region Delivery address
        /// <summary>
        /// Both directions use the wrapper's implicit conversions, so any short round-trips
        /// unchanged, including unknown codes.
        /// </summary>
        public SupplierDeliveryAddressType DeliveryAddressType
        {
            get { return (SupplierDeliveryAddressType)DeliveryAddressCode; }
            set { DeliveryAddressCode = value; }
        }

        public Address GetReportDeliveryAddress(Transaction transaction, User currentUser)
        {
            // The switch runs on the wrapper's implicit conversion to short. Codes other than 0
            // and 1 throw instead of falling back.
            switch(DeliveryAddressType)
            {
                case SupplierDeliveryAddressType.CustomerDeliveryAddressCode:
                    return transaction.Customer.DeliveryAddress;
                case SupplierDeliveryAddressType.ResellerAddressCode:
                    return currentUser.ResellerAddress;
                default:
                    throw new InvalidOperationException("Unknown address type {0}".FormatEx(DeliveryAddressType));
            }
        }
        #endregion

        public Supplier ArchiveClone()
        {
            // Copies the scalar settings into a new Supplier with a new Id. Its related
            // collections start empty.
            return new Supplier
            {
                Id = Guid.NewGuid(),
                Name = this.Name,
                Username = this.Username,
                Password = this.Password,
                UseCurrentUserCredentials = this.UseCurrentUserCredentials,
                EnableSecurity = this.EnableSecurity,
                IsDefault = this.IsDefault,
                DeliveryAddressType = this.DeliveryAddressType,
                SupplierTypeCode = this.SupplierTypeCode,
                ServiceUrl = this.ServiceUrl,
                ResellerNumber = this.ResellerNumber
            };
        }
     }
}
