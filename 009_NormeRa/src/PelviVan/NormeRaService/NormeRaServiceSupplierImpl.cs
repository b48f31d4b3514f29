/*
 * Sends sales transactions, transaction unions and their attachments to a supplier's WCF service,
 * and reads transaction state, DLT notifications and sending terms back from it. Each public
 * operation first checks the supplier URL: when it is exactly "-", no service is contacted,
 * transactions are simply marked Sent locally and reads return fixed or empty answers. Otherwise
 * GetServiceClient builds a client from the supplier settings or the current user's credentials
 * and checks the service version, and most calls run through DoWrappedCall, which disposes the
 * client and turns exceptions into a log entry, a dialog and a false result. After a successful
 * submit the service-side id is stored on the local transaction rows and a RefreshOrders message
 * is broadcast.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using Common.Utils;
using Common.Utils.Progress;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.Pricing.Database;
using NormeRa.UserManagement;
using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.NormeRaService
{
    /// <summary>
    /// Supplier implementation bound to one Supplier record and one user. Both are fixed at
    /// construction, and the Calculated* properties read them on every access, so changes to the
    /// supplier or user objects show up on the next call.
    /// </summary>
    internal class NormeRaServiceSupplierImpl : ISupplierImpl
    {
        /// <summary>
        /// Inclusive lower bound for the version string the service reports; "3.0" itself is
        /// accepted and "2.9" is rejected.
        /// </summary>
        public static readonly Version MinServiceVersion = new Version("3.0");
        /// <summary>
        /// Inclusive upper bound. Version compares minor numbers as integers, so "4.2" and "4.10"
        /// are both below 4.999999 and accepted, while "5.0" is rejected.
        /// </summary>
        public static readonly Version MaxServiceVersion = new Version("4.999999");

        private readonly Supplier _supplier;
        private readonly IUser _currentUser;

        public NormeRaServiceSupplierImpl(Supplier supplier, IUser currentUser)
        {
            // Both arguments are required because every Calculated* property dereferences one of
            // them.
            if (supplier == null) throw new ArgumentNullException("supplier");
            if (currentUser == null) throw new ArgumentNullException("currentUser");

            this._supplier = supplier;
            this._currentUser = currentUser;
        }

        internal string CalculatedSupplierResellerNumber
        {
            get
            {
                // With UseCurrentUserCredentials the reseller number comes from the current user,
                // cast to the concrete User type. Otherwise it comes from the supplier record. A
                // null result leaves the dealer number produced by GenerateTransactionCom
                // unchanged in the submit methods.
                return _supplier.UseCurrentUserCredentials ? ((User) _currentUser).ResellerNumber : _supplier.ResellerNumber;
            }
        }

        internal string CalculatedSupplierUsername
        {
            get
            {
                // Same choice as the reseller number. This name is sent both in the transaction
                // payload and as the WCF user name credential.
                return _supplier.UseCurrentUserCredentials ? _currentUser.SupplierUsername : _supplier.Username;
            }
        }

        internal string CalculatedSupplierPassword
        {
            get
            {
                // Returns the stored form of the password; GetServiceClient passes it through
                // StringProtector.Decrypt before using it as a credential.
                return _supplier.UseCurrentUserCredentials ? _currentUser.SupplierPassword : _supplier.Password;
            }
        }

        internal string CalculatedSupplierUrl
        {
            get
            {
                // Every public entry point compares this against "-" to skip the service entirely.
                // GetServiceClient also uses it as the endpoint address.
                return _supplier.ServiceUrl;
            }
        }

        #region ISupplierImpl Members

        public Guid SupplierId
        {
            get { return _supplier.Id; }
        }

        public string Display
        {
            get { return _supplier.Name; }
        }

        public bool IsDefault
        {
            get { return _supplier.IsDefault; }
        }

        public bool SendTransaction(Transaction transaction, IEnumerable<UnitWrapper> units, ISalesDataContext context, ILogWriter log, IProgressContext progress, IMessage messageService)
        {
            // The "-" supplier needs no remote call. The transaction is saved as Sent with an
            // empty service-side id, and the order list is refreshed just as after a real send.
            if (CalculatedSupplierUrl == "-")
            {
                SetTransactionStatus(context, transaction.Id, Guid.Empty, Transaction.StatusEnum.Sent);
                Messenger.Send(PublicMessages.RefreshOrders, null);
                return true;
            }

            bool callResult;
            // Returns false when the call throws (the error is already shown and logged) or when
            // the service returns an empty id (callResult).
            return DoWrappedCall(client => SendTransactionCall(transaction, units, context, progress, client, messageService), log, out callResult) && callResult;
        }

        public bool SendTransactionUnion(TransactionUnion transactionUnion, IDictionary<Transaction, IList<UnitWrapper>> units,
            ISalesDataContext context, ILogWriter log, IProgressContext progressContext, IMessage messageService)
        {
            if (CalculatedSupplierUrl == "-")
            {
                SetTransactionUnionStatus(context, transactionUnion.Id, Guid.Empty, Transaction.StatusEnum.Sent);
                Messenger.Send(PublicMessages.RefreshOrders, null);
                return true;
            }

            bool callResult;
            // Same flow as SendTransaction. The public settings are resolved from the service
            // locator here and passed down, because SubmitTransactionUnion is static.
            return DoWrappedCall(client => SendTransactionUnionCall(transactionUnion, units, context, progressContext, client, Services.Get<IPublicSettings>(), messageService), log, out callResult) && callResult;
        }

        private bool SendTransactionCall(Transaction transaction, IEnumerable<UnitWrapper> units, ISalesDataContext context,
            IProgressContext progressContext, NormeRaServiceClient client, IMessage messageService)
        {
            // The user name and reseller number are resolved once here, from either the supplier
            // or the current user, before the static submit runs.
            var serviceSideGuid = SubmitTransaction(CalculatedSupplierUsername, CalculatedSupplierResellerNumber, transaction, units, context, progressContext, client, _supplier, messageService);
            // An empty id from the service counts as a failed send. Nothing is written to the
            // database, so the transaction keeps its previous status.
            if (serviceSideGuid == Guid.Empty) return false;

            // Status defaults to Waiting: the order has reached the service but is still pending
            // there. GetTransactionState can later be queried with the stored id.
            SetTransactionStatus(context, transaction.Id, serviceSideGuid);
            Messenger.Send(PublicMessages.RefreshOrders, null);
            return true;
        }

        private void SetTransactionStatus(ISalesDataContext context, Guid transactionId, Guid serviceSideGuid,
            Transaction.StatusEnum status = Transaction.StatusEnum.Waiting)
        {
            // Reloads the row through the given context so the change is saved in that context,
            // independent of the transaction object that was sent.
            var dbTransaction = context.TransactionRepository.GetById(transactionId);
            if (dbTransaction == null) throw new InvalidOperationException("Cannot find transaction ID:" + transactionId);
            dbTransaction.TransactionId = serviceSideGuid;
            // The enum is stored as its integer value.
            dbTransaction.Status = (int) status;
            context.SaveChanges();
        }

        private bool SendTransactionUnionCall(TransactionUnion transactionUnion, IDictionary<Transaction, IList<UnitWrapper>> units,
            ISalesDataContext dataContext, IProgressContext progressContext, NormeRaServiceClient client, IPublicSettings publicSettings, IMessage messageService)
        {
            var serviceSideGuid = SubmitTransactionUnion(CalculatedSupplierUsername, CalculatedSupplierResellerNumber, transactionUnion, units, progressContext, client, _supplier, publicSettings, messageService);
            if (serviceSideGuid == Guid.Empty) return false;

            SetTransactionUnionStatus(dataContext, transactionUnion.Id, serviceSideGuid);
            Messenger.Send(PublicMessages.RefreshOrders, null);
            return true;
        }

        private void SetTransactionUnionStatus(ISalesDataContext context, Guid transactionUnionId, Guid serviceSideGuid,
            Transaction.StatusEnum status = Transaction.StatusEnum.Waiting)
        {
            var dbTransactionUnion = context.TransactionUnionRepository.GetById(transactionUnionId);
            // Only the main transaction receives the service-side id.
            // SendTransactionAttachmentPrivate relies on this by falling back to the main
            // transaction's id for child transactions that have none.
            dbTransactionUnion.MainTransaction.TransactionId = serviceSideGuid;
            // The status is set on every transaction in CalculatedChildren, not on the union
            // record itself.
            foreach (var child in dbTransactionUnion.CalculatedChildren)
            {
                child.Status = (int) status;
            }
            context.SaveChanges();
        }

        private static Guid SubmitTransactionUnion(string username, string resellerNumber, TransactionUnion transactionUnion, IDictionary<Transaction, IList<UnitWrapper>> units, IProgressContext progressContext, NormeRaServiceClient client, Supplier supplier, IPublicSettings publicSettings, IMessage messageService)
        {
            // The union's payload is numbered with the main transaction's number, so the service
            // sees one order for the whole union.
            var com = transactionUnion.GenerateTransactionCom(username, transactionUnion.MainTransaction.TransactionNumber, publicSettings, units, supplier);
            if (resellerNumber != null) com.Dealer.Number = resellerNumber;

            // Progress moves to 50% just before the single blocking service call and to 100% only
            // when that call reports no errors.
            progressContext.UpdateStatus(LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.SendingOrder", "Text", "Sending order..."));
            progressContext.UpdateProgress(50.0d);

            var errors = TransactionComErrors.AllOk;
            // The service reports business errors through the out parameter rather than by
            // throwing. The returned id is still passed back to the caller, which treats
            // Guid.Empty as failure.
            var result = client.SubmitTransaction(out errors, com);
            if (errors != TransactionComErrors.AllOk)
            {
                var message = GetErrorMessage(errors);
                // Unlike SubmitTransaction, the dialog shows only the mapped error text, without
                // the supplier-name prefix. For an unmapped error code that text is empty.
                messageService.ShowDialog(message);
            }
            else
            {
                progressContext.UpdateStatus(LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.Done", "Text", "Done"));
                progressContext.UpdateProgress(100.0d);
            }

            return result;
        }

        
        private static Guid SubmitTransaction(string username, string resellerNumber, Transaction transaction, IEnumerable<UnitWrapper> units, ISalesDataContext context, IProgressContext progressContext, NormeRaServiceClient client, Supplier supplier, IMessage messageService)
        {           
            // The pricing room rows are built from the given context so that the total of
            // additional rows can go into the payload sent to the supplier.
            var rowProvider = new Pricing.RoomRowProvider(transaction, new PricingDatabase(context), null);
            rowProvider.ProvideRows();
            var additionalRowsTotal = rowProvider.GetAdditionalRowsTotal();
            var com = transaction.GenerateTransactionCom(username, transaction.TransactionNumber, additionalRowsTotal, Services.Get<IPublicSettings>(), units, supplier);
            // A non-null reseller number overrides the dealer number produced by
            // GenerateTransactionCom.
            if (resellerNumber != null) com.Dealer.Number = resellerNumber;

            progressContext.UpdateStatus(LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.SendingOrder", "Text", "Sending order..."));
            progressContext.UpdateProgress(50.0d);

            var errors = TransactionComErrors.AllOk;
            var result = client.SubmitTransaction(out errors, com);
            if (errors != TransactionComErrors.AllOk)
            {
                // Builds "Error while sending to supplier 'X'." followed by ": " and the mapped
                // error text. For example, InvalidUser adds the text telling the user to check the
                // user name and password.
                var message = LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.ErrorSending", "Text",
                                                                                "Error while sending to supplier '{0}'.")
                                   .FormatEx(supplier.Name) + ": " + GetErrorMessage(errors);
                messageService.ShowDialog(message);
            }
            else
            {
                progressContext.UpdateStatus(LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.Done", "Text", "Done"));
                progressContext.UpdateProgress(100.0d);
            }

            return result;
        }

        public void SendTransactionAttachments(Transaction transaction, ISalesDataContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (transaction == null) throw new ArgumentNullException("transaction");
            // The "-" supplier has no attachment endpoint, so nothing is sent, no progress window
            // is opened and no attachment gets a SentDate.
            if (CalculatedSupplierUrl == "-") return;

            var progressContext = Services.Get<IProgress>().CreateNewProgress();
            // The attachment list is copied into a List before the background task starts, so the
            // task iterates a fixed snapshot, and its count sizes the weight array.
            var transactionFiles = transaction.GetCalculatedAttachmentsForSupplier(_supplier).ToList();
            var weights = new double[transactionFiles.Count];
            for (var i = 0; i < weights.Length; i++)
            {
                // Every file gets the same weight, so no attachment counts for more in the
                // multi-step progress than another.
                weights[i] = 10.0;
            }

            var progressManager = new ProgressContextWithMultipleStepsHelper(progressContext, weights);

            //Task.Factory.StartNew is for allowing to show the progress window
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // One client serves all files, so the endpoint setup and version check run
                    // once per batch, not once per file.
                    using (var client = GetServiceClient())
                    {
                        foreach (var transactionFile in transactionFiles)
                        {
                            SendTransactionAttachmentPrivate(client, transactionFile, progressManager);
                            // Advancing the step after each file moves the helper on to the next
                            // attachment's share of the progress.
                            progressManager.CurStep++;
                        }
                        // SaveChanges runs only after every file has been sent, and it persists
                        // the SentDate values. If one file throws, the remaining files are not
                        // attempted and the SentDates already set in memory are not saved here.
                        context.SaveChanges();
                        progressContext.Finish();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are not wrapped by DoWrappedCall on this path, so any failure,
                    // including a version mismatch, is shown as a raw exception dialog.
                    Services.Get<IMessage>().ShowDialog(ex);
                }
                finally
                {
                    progressContext.Finish();
                }
            });

            // Show is called after the task has started, because the work must already be running
            // while the progress window is displayed.
            Services.Get<IProgress>().Show(progressContext);
        }

        public void SendTransactionUnionAttachments(TransactionUnion transactionUnion, ISalesDataContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (transactionUnion == null) throw new ArgumentNullException("transactionUnion");
            if (CalculatedSupplierUrl == "-") return;

            var progressContext = Services.Get<IProgress>().CreateNewProgress();
            // Same batch flow as SendTransactionAttachments, but the attachment list comes from
            // the union for this supplier.
            var transactionFiles = transactionUnion.GetCalculatedAttachmentsForSupplier(_supplier).ToList();
            var weights = new double[transactionFiles.Count];
            for (var i = 0; i < weights.Length; i++)
            {
                weights[i] = 10.0;
            }

            var progressManager = new ProgressContextWithMultipleStepsHelper(progressContext, weights);

            //Task.Factory.StartNew is for allowing to show the progress window
            Task.Factory.StartNew(() =>
            {
                try
                {
                    using (var client = GetServiceClient())
                    {
                        foreach (var transactionFile in transactionFiles)
                        {
                            SendTransactionAttachmentPrivate(client, transactionFile, progressManager);
                            progressManager.CurStep++;
                        }
                        context.SaveChanges();
                        progressContext.Finish();
                    }
                }
                catch (Exception ex)
                {
                    Services.Get<IMessage>().ShowDialog(ex);
                }
                finally
                {
                    progressContext.Finish();
                }
            });

            Services.Get<IProgress>().Show(progressContext);
        }

        public void SendTransactionAttachment(TransactionAttachment attachment, ISalesDataContext context, ILogWriter log, IProgressContext progressContext)
        {
            bool callResult;
            // The boolean result is discarded, so the caller gets no success flag. Failures are
            // only logged and shown by DoWrappedCall, and SaveChanges runs only when the send did
            // not throw.
            DoWrappedCall(client =>
                              {
                                  SendTransactionAttachmentPrivate(client, attachment, progressContext);
                                  context.SaveChanges();
                                  return true;
                              }, log, out callResult);
        }

        public TransactionComState GetTransactionState(out string additionalStateStr, Guid guid)
        {
            // The "-" supplier always reports Processed with an empty additional state, because
            // nothing was ever sent remotely.
            if (CalculatedSupplierUrl == "-")
            {
                additionalStateStr = "";
                return TransactionComState.Processed;
            }

            // This call is not wrapped: connection, version and service exceptions propagate to
            // the caller, and no dialog is shown.
            using (var client = GetServiceClient())
            {
                return client.GetTransactionState(out additionalStateStr, guid);
            }
        }

		public IEnumerable<DltNotificationCom> GetDltNotifications(ILogWriter logWriter)
        {
			IEnumerable<DltNotificationCom> dltNotificationComs;
			// Null means the call failed and was already logged and shown. A null returned by the
			// service itself also passes through unchanged.
			if(DoWrappedCall(client => client.GetDltNotifications(), logWriter, out dltNotificationComs))
			{
				return dltNotificationComs;
			}
			return null;
		}

		public string GetSendingTerms(ILogWriter logWriter)
		{
			string sendingTerms;
			// Same pattern as GetDltNotifications. A null return covers both a failed call and a
			// service that returned null.
			if(DoWrappedCall(client => client.GetSendingTerms(), logWriter, out sendingTerms))
			{
				return sendingTerms;
			}
			return null;
		}

		public bool IsConnectionOk(ILogWriter logWriter)
		{
			try
			{
				// Creating a client is a full connectivity test: it performs a GetServiceVersion
				// round trip and the version range check. Any exception, for example a bad URL or
				// an incompatible version, is logged and yields false.
				var serviceClient = GetServiceClient();
				if (serviceClient != null)
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				logWriter.Error("Failed to connect to service", ex);
			}

			return false;
		}

        #endregion

        internal NormeRaServiceClient GetServiceClient()
        {
            var client = new NormeRaServiceClient();
            // An unparsable URL makes EndpointAddress throw UriFormatException here. DoWrappedCall
            // catches it and shows the invalid-URL dialog with the URL.
            client.Endpoint.Address = new EndpointAddress(CalculatedSupplierUrl);
            
            // Security mode and reader quotas are adjusted only when the configured binding is a
            // WSHttpBinding. Any other binding keeps its configured settings.
            var binding = client.Endpoint.Binding as WSHttpBinding;
            if (binding != null)
            {
                // With EnableSecurity, TransportWithMessageCredential sends the user name and
                // password over the secured transport. Otherwise no WCF security is applied.
                binding.Security.Mode = _supplier.EnableSecurity ? SecurityMode.TransportWithMessageCredential : SecurityMode.None;
                // Raises the string content quota to its maximum so that large string values in
                // replies are not rejected by the reader.
                binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            }
            
            client.ClientCredentials.UserName.UserName = CalculatedSupplierUsername;
            client.ClientCredentials.UserName.Password = StringProtector.Decrypt(CalculatedSupplierPassword);

            // The version check must follow the credential setup because it is a real service
            // call. A non-version string makes the Version constructor throw, which callers handle
            // like any other failure.
            var serviceVersion = new Version(client.GetServiceVersion());
            if (serviceVersion > MaxServiceVersion || serviceVersion < MinServiceVersion)
            {
                // The exception carries the display name and both bounds. DoWrappedCall shows its
                // Message as the detail line.
                throw new IncompatibleSalesServiceException(Display, MinServiceVersion, MaxServiceVersion, serviceVersion);
            }

            return client;
        }

        private void SendTransactionAttachmentPrivate(NormeRaServiceClient client, TransactionAttachment attachment, IProgressContext progressContext)
        {
            if (client == null) throw new ArgumentNullException("client");
            if (attachment == null) throw new ArgumentNullException("attachment");
            if (progressContext == null) throw new ArgumentNullException("progressContext");

            // Two different ids are sent: the local transaction's Id and the service-side
            // TransactionId assigned when the order was submitted.
            var transactionId = attachment.Transaction.Id;

            var serviceSideGuid = attachment.Transaction.TransactionId;

            // If TransactionId is null this might be a union transaction and in this case we use master transaction to send attachment
            if (!serviceSideGuid.HasValue && attachment.Transaction.TransactionUnion != null && attachment.Transaction.TransactionUnion.MainTransaction != null)
                serviceSideGuid = attachment.Transaction.TransactionUnion.MainTransaction.TransactionId;

            // An attachment can only be sent once its transaction, or its union's main
            // transaction, holds a service-side id. Otherwise the send stops before any data is
            // read.
            if (!serviceSideGuid.HasValue)
                throw new InvalidOperationException("Cannot send attachment of an unsent transaction");

            progressContext.UpdateStatus(attachment.Filename);
            
            // The attachment bytes are loaded fully into memory and wrapped so that reads made
            // during upload can report to the progress context.
            var fileContent = new StreamWithProgress(new MemoryStream(attachment.GetAttachment().Data), progressContext);
            client.SendTransactionAttachment(attachment.Filename, transactionId, serviceSideGuid.Value, fileContent);
            // SentDate is set only after the upload call returns without throwing. It is persisted
            // by the caller's SaveChanges, not here.
            attachment.SentDate = DateTime.Now;
            // The sent-log entry goes to the union when the transaction belongs to one, otherwise
            // to the transaction itself.
            if (attachment.Transaction.TransactionUnion != null)
                attachment.Transaction.TransactionUnion.AddAttachmentSentLogMessage(attachment.Filename, _supplier.Name);
            else
                attachment.Transaction.AddAttachmentSentLogMessage(attachment.Filename, _supplier.Name);
        }

        private static string GetErrorMessage(TransactionComErrors errorCode)
        {
            // Only three error codes have translated texts. Any other non-AllOk code yields an
            // empty string, so the dialog shows just the prefix built by the caller, if any.
            switch (errorCode)
            {
                case TransactionComErrors.TransactionAlreadyExists:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.AlreadyExists", "Text",
                        "Transaction with this number already exists in the ERP database. \n" +
                        "Please check your number range configuration.");
                case TransactionComErrors.InvalidUser:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.UserNotFound", "Text",
                        "User was not found from the ERP database. \n" +
                        "Check your user name and password from the settings.");
                case TransactionComErrors.RoomQuantityNotSupported:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.RoomQuantityNotSupported", "Text",
                        "Room quantity is not supported by the supplier.");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Executes a wrapped call. If an exception is thrown, false is returned.
        /// </summary>
        private bool DoWrappedCall<T>(Func<NormeRaServiceClient, T> wrappedCall, ILogWriter log, out T result)
        {
            // The user-facing prefix and the log prefix are built before the try block, so every
            // catch branch can combine them with its specific detail.
            var message = LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.Error", "Text",
                                                               "Error contacting supplier '{0}'.");
            message = message.FormatEx(_supplier.Name);

            var logMessage = "Error while contacting supplier '{0}'. ".FormatEx(_supplier.Name);

            try
            {
                // Client creation is inside the try block, so URL, credential and version-check
                // failures get the same dialogs as failures of the wrapped call. The using block
                // disposes the client after the call.
                using (var client = GetServiceClient())
                {
                    if (client == null)
                    {
                        result = default(T);
                        return false;
                    }
                    // Exceptions thrown by wrappedCall itself, such as InvalidOperationException
                    // from SetTransactionStatus, fall through to the generic catch at the end.
                    result = wrappedCall(client);
                    return true;
                }
            }
            catch (UriFormatException ex)
            {
                log.Error(logMessage, ex);
                var dialogText = LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.InvalidUri", "Text", "The URL for supplier '{0}' is invalid (URL: '{1}').");
                Services.Get<IMessage>().ShowDialog(dialogText.FormatEx(_supplier.Name, CalculatedSupplierUrl), ex);
            }
            catch (TimeoutException ex)
            {
                log.Error(logMessage + "The service operation timed out", ex);
                Services.Get<IMessage>().ShowDialog(message + Environment.NewLine +
                                                    LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.TimeOutError", "Text", "The service operation timed out."), ex);
            }
            catch (FaultException ex)
            {
                log.Error(logMessage + "An unknown exception was received", ex);
                Services.Get<IMessage>().ShowDialog(message + Environment.NewLine +
                                                    LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.UnknownError", "Text", "An unknown exception was received."), ex);
            }
            catch (MessageSecurityException ex)
            {
                log.Error(logMessage + "Security error", ex);
                Services.Get<IMessage>().ShowDialog(message + Environment.NewLine +
                                                    LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.SecurityError", "Text", "Security error."), ex);
            }
            catch (CommunicationException ex)
            {
                log.Error(logMessage + "Communication problem" , ex);
                var webEx = ex.InnerException as WebException;
                if (webEx != null)
                {
                    // The HTTP status is known only when the inner web exception carries an
                    // HttpWebResponse. Otherwise it stays null and is shown as "-".
                    var statusCode = (webEx.Response is HttpWebResponse) ? (HttpStatusCode?)((HttpWebResponse)webEx.Response).StatusCode : null;
                    // A 500 response gets the server-side text. DNS and connection failures get
                    // the unreachable-server text. Anything else, such as a 404, shows the generic
                    // text with the code, for example "(Status code: NotFound)".
                    if (statusCode == HttpStatusCode.InternalServerError)
                    {
                        Services.Get<IMessage>().ShowDialog(message + Environment.NewLine +
                                                            LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.CommunicationError.InternalServerError", "Text", "There is a problem on the server side (server returned error 500 - Internal Server Error)."), ex);
                    }
                    else if (webEx.Status == WebExceptionStatus.NameResolutionFailure || webEx.Status == WebExceptionStatus.ConnectFailure)
                    {
                        Services.Get<IMessage>().ShowDialog(message + Environment.NewLine +
                                                            LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.CommunicationError.NameResolutionFailure", "Text", "Server is not responding - please check that the URL is valid and/or that your firewall is not blocking this address. This could also be an indication that the server is down."), ex);
                    }
                    else
                    {
                        Services.Get<IMessage>().ShowDialog(string.Format("{0}\n{1} (Status code: {2})", message, LanguageDictionary.Current.Translate<string>
                            ("Loc.Sales.SendProgress.CommunicationError", "Text", "There was a communication problem."), statusCode.HasValue ? statusCode.ToString() : "-"), ex);
                    }
                }
                else
                {
                    Services.Get<IMessage>().ShowDialog(message + Environment.NewLine +
                                                        LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.CommunicationError", "Text", "There was a communication problem."), ex);
                }
            }
            catch (IncompatibleSalesServiceException ex)
            {
                log.Error(logMessage, ex);
                Services.Get<IMessage>().ShowDialog(message + Environment.NewLine +
                                                    ex.Message);
            }
            catch (Exception ex)
            {
                log.Error(logMessage, ex);
                Services.Get<IMessage>().ShowDialog(message + Environment.NewLine +
                                                    LanguageDictionary.Current.Translate<string>("Loc.Sales.SendProgress.UnknownError", "Text", "An unknown exception was received."), ex);
            }
            finally
            {
                // Runs on every path, success or failure, so WPF re-evaluates the CanExecute state
                // of commands after the call.
                CommandManager.InvalidateRequerySuggested();
            }

            // Reached only after a caught exception. The out value is reset to its default and
            // false is returned, so callers such as SendTransaction report failure.
            result = default(T);
            return false;
        }
    }
}
