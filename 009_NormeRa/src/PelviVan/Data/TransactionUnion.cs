/*
 * Groups several Transaction entities (rooms) into one union led by a main transaction, and owns
 * the union's price rows, log messages and per-supplier metadata. It is an Entity Framework
 * EntityObject: scalar setters report changes to the change tracker, and navigation properties go
 * through the RelationshipManager. Transactions enter through the owner-checked add path, which
 * numbers their Order. CalculatedChildren then reduces them to the newest version per transaction
 * number, and both pricing (through UnionRowProvider) and the send payload (TransactionCom) are
 * built from that reduced set. Deletion, removal and archiving walk the same relationships,
 * deleting or detaching owned objects before the union itself is touched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Data.Entity.Spatial;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.PelviVan.NormeRaService;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using NormeRa.Pricing.ViewModels;
using NormeRa.UserManagement;
using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data
{
    [EdmEntityTypeAttribute(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "TransactionUnion")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public partial class TransactionUnion : EntityObject, IUnion, ISendableOrder
    {
        /// <summary>
        /// Sets only the three required non-nullable scalars; CachedTotal and LastOpened stay null
        /// and every relationship starts empty.
        /// </summary>
        public static TransactionUnion CreateTransactionUnion(global::System.Guid id, global::System.DateTime dateCreated, global::System.String name)
        {
            return new TransactionUnion
                   {
                       Id = id,
                       DateCreated = dateCreated,
                       Name = name,
                   };
        }

        #region Primitive Properties
        /// <summary>
        /// Entity key. Unlike the other scalar setters, this one skips the notifications and hooks
        /// when the new Guid equals the current one.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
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
                    // The order is hook, ReportPropertyChanging, store, ReportPropertyChanged,
                    // hook; the two Report calls let the change tracker record the old and new
                    // value so the change is saved.
                    OnIdChanging(value);
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                    OnIdChanged();
                }
            }
        }
        private global::System.Guid _Id;
        /// <summary>
        /// Partial hooks can be given a body in another part of this partial class; without a body,
        /// calling them does nothing.
        /// </summary>
        partial void OnIdChanging(global::System.Guid value);
        partial void OnIdChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.DateTime DateCreated
        {
            get
            {
                return _DateCreated;
            }
            set
            {
                // No equality check here, so assigning the same date still raises change
                // notifications.
                OnDateCreatedChanging(value);
                ReportPropertyChanging("DateCreated");
                _DateCreated = StructuralObject.SetValidValue(value, "DateCreated");
                ReportPropertyChanged("DateCreated");
                OnDateCreatedChanged();
            }
        }
        private global::System.DateTime _DateCreated;
        partial void OnDateCreatedChanging(global::System.DateTime value);
        partial void OnDateCreatedChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                // The false argument marks Name as non-nullable, so assigning null is rejected
                // instead of stored.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();

        /// <summary>
        /// Null means no cached total, and GetTotalPrice then recalculates from the price rows; it
        /// is also read and written through IUnion.CachedTotal.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Double> CachedTotal
        {
            get
            {
                return _CachedTotal;
            }
            set
            {
                OnCachedTotalChanging(value);
                ReportPropertyChanging("CachedTotal");
                _CachedTotal = StructuralObject.SetValidValue(value, "CachedTotal");
                ReportPropertyChanged("CachedTotal");
                OnCachedTotalChanged();
            }
        }
        private Nullable<global::System.Double> _CachedTotal;
        partial void OnCachedTotalChanging(Nullable<global::System.Double> value);
        partial void OnCachedTotalChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> LastOpened
        {
            get
            {
                return _LastOpened;
            }
            set
            {
                OnLastOpenedChanging(value);
                ReportPropertyChanging("LastOpened");
                _LastOpened = StructuralObject.SetValidValue(value, "LastOpened");
                ReportPropertyChanged("LastOpened");
                OnLastOpenedChanged();
            }
        }
        private Nullable<global::System.DateTime> _LastOpened;
        partial void OnLastOpenedChanging(Nullable<global::System.DateTime> value);
        partial void OnLastOpenedChanged();
        #endregion


        #region Navigation Properties

        /// <summary>
        /// Private, so outside code reaches transactions only through GetAllTransactions,
        /// CalculatedChildren and AddTransaction. The collection can hold several transactions that
        /// share a TransactionNumber.
        /// </summary>
        [XmlIgnore, SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionUnionTransaction", "Transaction")]
        private EntityCollection<Transaction> Transactions {
        // The relationship and role strings must match the model exactly, or the
        // RelationshipManager cannot resolve the collection.
        get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Transaction>("NormeRa.PelviVan.Data.Model.TransactionUnionTransaction", "Transaction"); }
        // A null value is ignored; only a non-null collection is attached as the related
        // collection.
        set { if (value != null) { ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Transaction>("NormeRa.PelviVan.Data.Model.TransactionUnionTransaction", "Transaction", value); } }
        }

        /// <summary>
        /// May be null: StatusText and IsSent handle that, but GenerateTransactionCom,
        /// CreateRowProvider and the IUnion Vat and AllAdditionalRows members dereference it
        /// directly.
        /// </summary>
        [XmlIgnore, SoapIgnore]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionUnion_MainTransaction", "Transaction")]
        [DataMemberAttribute()]
        public Transaction MainTransaction
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.TransactionUnion_MainTransaction", "Transaction").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.TransactionUnion_MainTransaction", "Transaction").Value = value;
            }
        }
        /// <summary>
        /// Exposes the underlying reference object, e.g. for explicit loading; Browsable(false)
        /// hides it from property grids.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Transaction> MainTransactionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.TransactionUnion_MainTransaction", "Transaction");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.TransactionUnion_MainTransaction", "Transaction", value);
                }
            }
        }

        /// <summary>
        /// Rows whose Transaction is null belong to the union itself; IUnion.PriceRows uses that
        /// test to keep them apart from room rows.
        /// </summary>
        [XmlIgnore, SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "PriceRowBasic_TransactionUnion", "PriceRowBasic")]
        public EntityCollection<PriceRowBasic> PriceRows {
        get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PriceRowBasic>("NormeRa.PelviVan.Data.Model.PriceRowBasic_TransactionUnion", "PriceRowBasic"); }
        set { if (value != null) { ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PriceRowBasic>("NormeRa.PelviVan.Data.Model.PriceRowBasic_TransactionUnion", "PriceRowBasic", value); } }
        }

        [XmlIgnore, SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "LogMessage_TransactionUnion", "LogMessage")]
        public EntityCollection<LogMessage> Log {
        get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<LogMessage>("NormeRa.PelviVan.Data.Model.LogMessage_TransactionUnion", "LogMessage"); }
        set { if (value != null) { ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<LogMessage>("NormeRa.PelviVan.Data.Model.LogMessage_TransactionUnion", "LogMessage", value); } }
        }

        /// <summary>
        /// Key/value pairs tied to a supplier; GenerateTransactionCom sends only those of the
        /// target supplier.
        /// </summary>
        [XmlIgnore, SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionUnionSupplierMetadata", "SupplierMetadata")]
        public EntityCollection<SupplierMetadata> SupplierMetadata
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<SupplierMetadata>("NormeRa.PelviVan.Data.Model.TransactionUnionSupplierMetadata", "SupplierMetadata"); }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<SupplierMetadata>("NormeRa.PelviVan.Data.Model.TransactionUnionSupplierMetadata", "SupplierMetadata", value);
                }
            }
        }

        #endregion
        /// <summary>
        /// Not an Edm property and not a data member, so it is neither persisted nor serialized;
        /// callers set it before GenerateTransactionCom or AddTransactionSentLogMessage, which both
        /// branch on it.
        /// </summary>
        public Transaction.SendTransactionType SendType { get; set; }

        /// <summary>
        /// Deletes the union, every transaction in it and each transaction's history, saving after
        /// every step and reporting progress as a percentage.
        /// </summary>
        public static void DeleteWithTransactionsAndHistory(TransactionUnion transactionUnion, IProgressContext progress,
            ISalesDataContext context, bool silent)
        {
            List<Transaction> transactionToDelete = new List<Transaction>();
            // The list is collected before Delete runs, because Delete unlinks the transactions
            // and GetAllTransactions would return nothing afterwards.
            foreach (var transaction in transactionUnion.GetAllTransactions().ToArray())
            {
                transactionToDelete.Add(transaction);
                transactionToDelete.AddRange(transaction.GetHistory(context));
            }

            // History of different transactions can overlap, and may include union members;
            // Distinct ensures each transaction is deleted once.
            transactionToDelete = transactionToDelete.Distinct().ToList();

            // Two steps each (delete, then save) for the union and for every transaction. With 3
            // transactions maxProgress is 8: the union's delete reports 12.5, its save 25, and the
            // last transaction's save 100.
            double maxProgress = 2 * (1 + transactionToDelete.Count);

            int progressCounter = 0;
            // The union is deleted and saved first, so the transactions are already detached from
            // it when they are deleted one by one.
            Delete(transactionUnion, context);
            progressCounter++;
            if (progress != null)
                progress.UpdateProgress(100 * (double) progressCounter / maxProgress);
            // The intermediate saves are always silent; only the closing save below depends on the
            // silent flag.
            context.SaveChangesSilent();
            progressCounter++;
            if (progress != null)
                progress.UpdateProgress(100 * (double) progressCounter / maxProgress);

            foreach (var transaction in transactionToDelete)
            {
                Transaction.Delete(transaction, context);
                progressCounter++;
                if (progress != null)
                    progress.UpdateProgress(100 * (double) progressCounter / maxProgress);
                context.SaveChangesSilent();
                progressCounter++;
                if (progress != null)
                    progress.UpdateProgress(100 * (double) progressCounter / maxProgress);
            }

            if (!silent)
                context.SaveChanges();
            else
                context.SaveChangesSilent();
        }

        /// <summary>
        /// Removes the union and everything it owns without saving; the caller must save. Member
        /// transactions are detached, not deleted.
        /// </summary>
        public static void Delete(TransactionUnion transactionUnion, ISalesDataContext context)
        {
            // Sets main transaction reference to null
            transactionUnion.MainTransaction = null;

            // Deletes the log messages.
            foreach (var logMessage in transactionUnion.Log.ToList())
                context.DeleteObject(logMessage);

            // Price rows include the rows of member transactions, since IUnion.PriceRows treats
            // those with a non-null Transaction as room rows; the whole collection is deleted.
            foreach (var priceRow in transactionUnion.PriceRows.ToArray())
                context.DeleteObject(priceRow);

            foreach (var supplierMetadata in transactionUnion.SupplierMetadata.ToArray())
                context.DeleteObject(supplierMetadata);

            // Clearing the transaction's side of the link also removes it from Transactions, which
            // is why this loop needs the copy too.
            foreach (var transaction in transactionUnion.Transactions.ToList())
                transaction.TransactionUnion = null;

            // Deletes the transaction union object.
            context.DeleteObject(transactionUnion);
        }

        /// <summary>
        /// A cached value is returned as is, including 0, because the test is for null; e.g. a
        /// CachedTotal of 1500 returns 1500 without touching the database. The computed total is
        /// not written back to the cache.
        /// </summary>
        public double GetTotalPrice()
        {
            if (CachedTotal != null)
                return CachedTotal.Value;


            // Uses a fresh context from the service locator, not the one this entity is attached
            // to, and disposes it when done.
            using (ISalesDataContext context = Services.Get<ISalesDataContext>())
            {
                PricingDatabase pricingDatabase = new PricingDatabase(context);

                var provider = new UnionRowProvider(this, pricingDatabase);
                provider.ProvideRows();

                return provider.GetUnionTotal();
            }
        }

        /// <summary>
        /// Keeps one transaction per TransactionNumber, the one with the latest DateAdded, then
        /// sorts by Order and number. If two rows share number 10, only the newer one appears. Each
        /// read runs the query again and returns a new list.
        /// </summary>
        public IEnumerable<Transaction> CalculatedChildren
        {
            get
            {
                return Transactions
                    .GroupBy(o => o.TransactionNumber)
                    .Select(o => o.OrderByDescending(o2 => o2.DateAdded).First())
                    .OrderBy(o => o.Order)
                    .ThenBy(o => o.TransactionNumber).ToList();
            }
        }

        /// <summary>
        /// Collects attachments only from the calculated children, so attachments of older versions
        /// are never included.
        /// </summary>
        public IEnumerable<TransactionAttachment> GetCalculatedAttachmentsForSupplier(Supplier supplier)
        {
            return CalculatedChildren
                .SelectMany(o => o.Attachments)
                .Where(o => o.ShouldBeSentToSupplier(supplier))
                .ToList();
        }

        public string StatusText
        {
            get
            {
                if (MainTransaction == null)
                    return "-";

                // The stored Status value is cast to StatusEnum before it is turned into text.
                return Transaction.GetStatusText((Transaction.StatusEnum) MainTransaction.Status);
            }
        }

        /// <summary>
        /// Requires MainTransaction to be set, and units must have an entry for every calculated
        /// child because it is read with the indexer.
        /// </summary>
        public TransactionCom GenerateTransactionCom(string username, long transactionNumber, IPublicSettings publicSettings, IDictionary<Transaction, IList<UnitWrapper>> units, Supplier supplier)
        {
            if (username == null)
                throw new ArgumentNullException("username");

            // Header fields come from the main transaction; Deposit is narrowed to float, and a
            // missing State becomes an empty string.
            var transactionCom = new TransactionCom
                                 {
                                     Username = username,
                                     Number = transactionNumber,
                                     Title = Name,
                                     MainRoomId = MainTransaction.Id,
                                     Deposit = (float)MainTransaction.Deposit,
                                     DepositDate = MainTransaction.DepositDate,
                                     OfferExpirationDate = MainTransaction.OfferValidUntil,
                                     DeliveryTerms = MainTransaction.DeliveryTerms,
                                     DeliveryMethod = MainTransaction.DeliveryMethod,
                                     PaymentTerms = MainTransaction.PaymentTerms,
                                     Comment = MainTransaction.Comments,
                                     VatPercentage = MainTransaction.Vat,
                                     State = MainTransaction.State != null ? MainTransaction.State.Name : String.Empty
                                   };

            // Merges the main transaction's log with the union's own log, sorted oldest first by
            // date.
            var logEntries = new List<LogEntryCom>();

            logEntries.AddRange(MainTransaction
                .Log
                .Select(o => new LogEntryCom
                             {
                                 Date = o.Date,
                                 Message = o.LogString
                             }));

            logEntries.AddRange(Log
                .Select(o => new LogEntryCom
                             {
                                 Date = o.Date,
                                 Message = o.LogString
                             }));

            transactionCom.LogEntries = logEntries.OrderBy(o => o.Date).ToArray();

            // Converts the VAT percentage to a factor used to strip VAT from totals: Vat 25 gives
            // 1.25, so a gross total of 1250 is sent as 1000.
            double vatMultiplier = 1 + transactionCom.VatPercentage / 100;

            using (ISalesDataContext context = Services.Get<ISalesDataContext>())
            {
                // ProvideRows must run before PriceRows is read. This provider gets no message
                // service or settings, unlike the ones built by CreateRowProvider.
                var provider = new UnionRowProvider(this, new PricingDatabase(context));
                provider.ProvideRows();
                var priceRows = provider.PriceRows;

                var additionalPrices = new List<AdditionalPriceCom>();
                // Top-level unit rows (no parent) and all additional rows are sent as extra
                // prices; a null Total counts as 0.
                additionalPrices.AddRange(priceRows
                    .Where(o => o is PriceRowUnitViewModel && o.Parent == null)
                    .Select(o => new AdditionalPriceCom
                                 {
                                     Name = o.Header,
                                     Value = o.Total.GetValueOrDefault() / vatMultiplier
                                 }));

                additionalPrices.AddRange(priceRows
                    .OfType<PriceRowAdditionalViewModel>()
                    .Select(o => new AdditionalPriceCom
                    {
                        Name = o.Header,
                        Value = o.Total.GetValueOrDefault() / vatMultiplier
                    }));

                transactionCom.AdditionalPrices = additionalPrices.ToArray();
                transactionCom.Customer = MainTransaction.Customer.ToCustomerCom();
                transactionCom.Dealer = MainTransaction.Dealer.ToDealerCom();

                // When the logged-in user is a User, its reseller number and salesperson name
                // replace the dealer values taken from the main transaction.
                if (Services.Get<ILoginService>().LoggedInUser is User user)
                {
                    transactionCom.Dealer.Number = user.ResellerNumber;
                    transactionCom.Dealer.SellerName = user.SalespersonName;
                }

                // Compares supplier Ids, so supplier must not be null.
                transactionCom.SupplierMetadata = SupplierMetadata
                    .Where(o => o.Supplier.Id == supplier.Id)
                    .Select(o => new SupplierMetadataCom
                    {
                        Key = o.Key,
                        Value = o.Value
                    }).ToArray();

                // The array is sized from CalculatedChildren and filled by a second enumeration;
                // both see the same result as long as Transactions is not changed in between.
                transactionCom.Rooms = new RoomCom[CalculatedChildren.Count()];

                int i = 0;
                foreach (var transaction in CalculatedChildren)
                {
                    var roomCom = transaction.GenerateRoomCom(
                        provider.GetRoomTotal(transaction),
                        provider.GetRoomSellerProfit(transaction),
                        transaction.Vat,
                        units[transaction],
                        context);

                    // Reference comparison, so exactly the entity that is MainTransaction is
                    // flagged as main.
                    roomCom.IsMain = transaction == MainTransaction;

                    transactionCom.Rooms[i] = roomCom;
                    i++;
                }

                // Maps the four known send types; any other value leaves Type at its default.
                if (SendType == Transaction.SendTransactionType.FactoryOrder)
                    transactionCom.Type = TransactionCom.TransactionType.FactoryOrder;
                else if (SendType == Transaction.SendTransactionType.FactoryOrderNotification)
                    transactionCom.Type = TransactionCom.TransactionType.FactoryOrderNotification;
                else if (SendType == Transaction.SendTransactionType.Offer)
                    transactionCom.Type = TransactionCom.TransactionType.Offer;
                else if (SendType == Transaction.SendTransactionType.OrderAgreement)
                    transactionCom.Type = TransactionCom.TransactionType.OrderAgreement;

            }
            return transactionCom;
        }

        IEnumerable<IAdditionalRow> IUnion.AllAdditionalRows
        {
            // Only enabled additional rows from the main transaction's settings snapshot are
            // exposed; the empty setter makes assignments through the interface do nothing.
            get { return MainTransaction.TransactionSettingsSnapshot.AdditionalPricingRows.Where(o => o.IsEnabled); }
            set { }
        }

        IEnumerable<IPriceRowBase> IUnion.PriceRows
        {
            get
            {
                // Room rows come first in room order, followed by the union-level rows (no
                // Transaction), sorted by CreatedOn and then Header.
                return ((IUnion)this).Rooms.SelectMany(o => o.PriceRows)
                .Concat(PriceRows.Where(o => o.Transaction == null).OrderBy(o => o.CreatedOn).ThenBy(o => o.Header));
            }
            set { }
        }

        double IUnion.Vat => MainTransaction.Vat;

        IEnumerable<IRoom> IUnion.Rooms
        {
            get { return CalculatedChildren; }
            set { }
        }

        /// <summary>
        /// Returns every linked transaction, including older versions of the same number, as a lazy
        /// view of the live collection; callers that change the union should copy it first.
        /// </summary>
        public IEnumerable<Transaction> GetAllTransactions()
        {
            return Transactions.Select(o => o);
        }

        public void AddTransaction(Transaction transaction)
        {
            PrivateAddTransaction(transaction, true);
        }

        /// <summary>
        /// Checks the owner, assigns the next Order, links the transaction and optionally logs the
        /// addition.
        /// </summary>
        internal void PrivateAddTransaction(Transaction transaction, bool log, bool validateOwner = true)
        {
            if (validateOwner)
            {
                // The translated text is looked up before either check, and the English string is
                // used when no translation exists.
                string errorDisciption = LanguageDictionary.Current.Translate<string>(
                    "Loc.Sales.TransactionUnion.OwnerError",
                    "Text",
                    "Cannot add transaction to the union as the handlers are different - make sure the orders have the same handler in the orders General settings");

                // If main is set, use that as validation
                if (MainTransaction != null &&
                    transaction.Owner.Id != MainTransaction.Owner.Id)
                {
                    throw new InvalidOperationException(errorDisciption);
                }

                // If no main is found, just use validation against first. Should not occur.
                if (Transactions.Any() &&
                    transaction.Owner != null &&
                    transaction.Owner.Id !=
                    Transactions.First().Owner.Id)
                {
                    throw new InvalidOperationException(errorDisciption);
                }
            }

            // The first transaction gets 0; later ones get the highest Order plus 1, so with
            // orders 0, 1 and 3 the next is 4, and gaps are not reused.
            int order = 0;
            if (Transactions.Any())
                order = Transactions.Max(o => o.Order) + 1;
            transaction.Order = order;

            Transactions.Add(transaction);

            if (log)
            {
                // The number is formatted with the invariant culture, so the stored log argument
                // does not depend on the user's locale.
                LogMessage logMessage = new LogMessage(
                    "TransactionUnion_TransactionAdded",
                    transaction.TransactionNumber.ToString(CultureInfo.InvariantCulture));
                Log.Add(logMessage);
            }
        }

        IRoom IUnion.MainRoom => MainTransaction;

        double? IUnion.CachedTotal
        {
            get { return CachedTotal; }
            set { CachedTotal = value; }
        }

        /// <summary>
        /// False when there is no main transaction, rather than throwing.
        /// </summary>
        public bool IsSent => MainTransaction != null && MainTransaction.IsSent;

        public UnionRowProvider CreateRowProvider(ISalesDataContext context, IUser user)
        {
            // Translates the user's privilege into the flag used by the overload below.
            return CreateRowProvider(context, user.HasPrivilege("Settings_OrderFactoryDiscountEditing"));
        }

        public UnionRowProvider CreateRowProvider(ISalesDataContext context, bool canUserEditFactoryDiscounts)
        {
            // The message service is optional: a failed lookup is swallowed and the provider is
            // built with null.
            IMessage message = null;
            // Message isn't needed in WPF environment
            try
            {
                message = Services.Get<IMessage>();
            }
            catch (Exception)
            {
            }

            // Needs MainTransaction, since its sent state is passed in; settings are read from the
            // service locator on every call.
            var provider = new UnionRowProvider(this, new PricingDatabase(context), message, MainTransaction.IsSent)
            {
                CanUserEditFactoryDiscounts = canUserEditFactoryDiscounts,
                ProfitCalculationBase = Services.Get<IPublicSettings>().ProfitCalculationBase,
                AdjustSellerPriceToMatchFusionPrice = Services.Get<IPublicSettings>().AdjustSellerPriceToMatchFusionPrice,
            };
            // Rows are provided before returning, so callers can read totals right away.
            provider.ProvideRows();
            return provider;
        }

        public void AddMainTransactionChangedMessage(long newMainTransactionNumber)
        {
            var message = new LogMessage(
                "TransactionUnion_MainTransactionChanged",
                newMainTransactionNumber.ToString(CultureInfo.InvariantCulture));
            Log.Add(message);
        }

        public void AddTransactionCreatedMessage(IEnumerable<long> transactionNumbers)
        {
            // Reuses the input if it is already an array, so the sequence is enumerated once; for
            // {101, 102} the log gets "2" and "101,102".
            var transactionNumbersCollection = transactionNumbers as long[] ?? transactionNumbers.ToArray();
            var message =
                new LogMessage(
                    "TransactionUnion_Created",
                    transactionNumbersCollection.Count().ToString(CultureInfo.InvariantCulture),
                    String.Join(",", transactionNumbersCollection));
            Log.Add(message);
        }

        public void AddAttachmentSentLogMessage(string filename, string supplierName)
        {
            var message = new LogMessage(
                "TransactionAttachmentSent",
                filename,
                supplierName);
            Log.Add(message);
        }

        public void AddTransactionSentLogMessage(string supplierName, ISalesDataContext context)
        {
            // Known send types get a fixed log key; supplierName is used only in the final branch.
            if (SendType == Transaction.SendTransactionType.Offer)
            {
                var message = new LogMessage("OfferSent", null);
                Log.Add(message);
            }
            else if (SendType == Transaction.SendTransactionType.FactoryOrder)
            {
                var message = new LogMessage("OrderSent", null);
                Log.Add(message);
            }
            else if (SendType == Transaction.SendTransactionType.OrderAgreement)
            {
                var message = new LogMessage("OrderAgreementSent", null);
                Log.Add(message);
            }
            else if (SendType == Transaction.SendTransactionType.FactoryOrderNotification)
            {
                var message = new LogMessage("OrderInformationNoteSent", null);
                Log.Add(message);
            }
            else
            {
                // This branch creates a context-tracked TransactionSentLogMessage with a new Id
                // and the local current time.
                var message = context.CreateObject<TransactionSentLogMessage>();
                message.Id = Guid.NewGuid();
                message.Date = DateTime.Now;
                message.SupplierName = supplierName;
                Log.Add(message);
            }

            // Saves immediately, unlike the other log helpers, which leave saving to the caller.
            context.SaveChanges();
        }

        /// <summary>
        /// Detaches every version of the transaction's number, deletes the price rows of the given
        /// transaction, logs the removal and saves.
        /// </summary>
        public void RemoveTransaction(Transaction transaction, ISalesDataContext context)
        {
            // If it's the main transaction being removed, take the first one left and set that as main.
            if (MainTransaction == transaction)
            {
                // The replacement main is the first other calculated child by Order and number;
                // First throws if no other child exists.
                MainTransaction = CalculatedChildren.First(o => o != transaction);
            }

            // Detaches all transactions containing this transaction number.
            foreach (
                Transaction tr in
                    Transactions.Where(o => o.TransactionNumber == transaction.TransactionNumber).ToList())
                tr.TransactionUnion = null;

            // Only the passed transaction's price rows are deleted; other detached versions with
            // the same number keep theirs.
            foreach (var row in transaction.PriceRows.ToArray())
            {
                context.DeleteObject(row);
            }

            var message = new LogMessage(
                "TransactionUnion_TransactionRemoved",
                transaction.TransactionNumber.ToString(CultureInfo.InvariantCulture));
            Log.Add(message);

            context.SaveChanges();
        }

        /// <summary>
        /// The clone gets a new Id and copies the scalars, with archive copies of the log and
        /// copies of the supplier metadata. Transactions, the main transaction and price rows are
        /// not copied, and the clone is not added to any context.
        /// </summary>
        public TransactionUnion ArchiveClone()
        {
            TransactionUnion clone = new TransactionUnion
                                     {
                                         Id = Guid.NewGuid(),
                                         Name = Name,
                                         DateCreated = DateCreated,
                                         LastOpened = LastOpened,
                                         CachedTotal = CachedTotal,
                                     };

            foreach (var logMessage in Log)
            {
                clone.Log.Add((LogMessage)logMessage.ArchiveClone());
            }

            foreach (var supplierMetadata in SupplierMetadata)
            {
                clone.SupplierMetadata.Add(supplierMetadata.Clone());
            }

            return clone;
        }

        public void AddOrUpdateSupplierMetadata(ISalesDataContext context, Supplier supplier, string metadataKey, string metadataValue)
        {
            // Matches the supplier by reference and the key exactly; GenerateTransactionCom
            // instead matches suppliers by Id.
            var existingData = SupplierMetadata.FirstOrDefault(o => o.Supplier == supplier && o.Key == metadataKey);
            if (existingData == null)
            {
                // A new entry is created through the context so it is tracked, and it is linked to
                // this union and the supplier.
                existingData = context.CreateObject<SupplierMetadata>();
                existingData.Id = Guid.NewGuid();
                existingData.TransactionUnion = this;
                existingData.Supplier = supplier;
                existingData.Key = metadataKey;

                SupplierMetadata.Add(existingData);
            }

            // The value is set for both new and existing entries; nothing is saved here.
            existingData.Value = metadataValue;
        }
    }
}
