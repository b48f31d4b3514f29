using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

using NormeRa.PelviVan.Data;

using ZALRIRO.Common.Utils;

namespace NormeRa.PelviVan.NormeRaService
{
    /// <summary>
    /// The standard project reference service interface.
    /// </summary>
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "NormeRaService.INormeRaService")]
    public interface INormeRaService
    {
        /// <summary>
        /// Sends a transaction to NormeRa to be processed. At this point in time
        /// the server will determine suppliers to be used. Later on the client will have to specify this.
        /// </summary>
        /// <param name="errorCode">Holds any additional error information if the result is not TransactionComErrors.AllOk</param>
        /// <param name="transactionCom">the transaction to process</param>
        /// <returns>an unique id identifying the transaction in the process queue</returns>
        [OperationContract(Action = "http://tempuri.org/INormeRaService/SubmitTransaction", ReplyAction = "http://tempuri.org/INormeRaService/SubmitTransactionResponse")]
        Guid SubmitTransaction(
            [MessageParameter(Name = "errorCode")] out TransactionComErrors errorCode,
            TransactionCom transactionCom);

        /// <summary>
        /// Gets the specified state of a transaction.
        /// </summary>
        /// <param name="additionalStateStr"></param>
        /// <param name="transactionGuid">the guid of the transaction to get the state for</param>
        /// <returns>the state if a transaction exists with the input id</returns>
        [OperationContract(Action = "http://tempuri.org/INormeRaService/GetTransactionState", ReplyAction = "http://tempuri.org/INormeRaService/GetTransactionStateResponse")]
        TransactionComState GetTransactionState(
            [MessageParameter(Name = "additionalStateStr")] out string additionalStateStr,
            Guid transactionGuid);

        /// <summary>
        /// Sends an attachment for a transaction that is sent.
        /// </summary>
        /// <param name="request">Request object describing the details of the receiving transaction and the file.</param>
        /// <returns>Wether the attachment was created or uploaded to the sending service or not, and some reference to this object.</returns>
        [OperationContract(Action = "http://tempuri.org/INormeRaService/SendTransactionAttachment", ReplyAction = "http://tempuri.org/INormeRaService/SendTransactionAttachmentResponse")]
        UploadFileResponse SendTransactionAttachment(UploadFileRequest request);

        /// <summary>
        /// Gets DLT notifications
        /// </summary>
        /// <returns></returns>
        [OperationContract(Action = "http://tempuri.org/INormeRaService/GetDltNotifications", ReplyAction = "http://tempuri.org/INormeRaService/GetDltNotificationsResponse")]
        DltNotificationCom[] GetDltNotifications();

        /// <summary>
        /// Gets the current service version
        /// </summary>
        /// <returns></returns>
        [OperationContract(Action = "http://tempuri.org/INormeRaService/GetServiceVersion", ReplyAction = "http://tempuri.org/INormeRaService/GetServiceVersionResponse")]
        string GetServiceVersion();

        /// <summary>
        /// Gets the sending terms
        /// </summary>
        /// <returns></returns>
        [OperationContract(Action = "http://tempuri.org/INormeRaService/GetSendingTerms", ReplyAction = "http://tempuri.org/INormeRaService/GetSendingTermsResponse")]
        string GetSendingTerms();
    }

    /// <summary>
    /// Interface describing all the operations that a supplier implementation must be able to perform
    /// in order to be usable by NormeRa.
    /// </summary>
    public interface ISupplierImpl
    {
        /// <summary>
        /// Gets the guid of the supplier in the system.
        /// </summary>
        Guid SupplierId { get; }

        /// <summary>
        /// Gets the string displaying the supplier implementation and its identity to the user.
        /// </summary>
        string Display { get; }

        /// <summary>
        /// Gets a boolean value indicating if this supplier is the default supplier.
        /// </summary>
        bool IsDefault { get; }

        /// <summary>
        /// Gets a boolean indicating if the connection to the service is currently ok or not
        /// </summary>
        bool IsConnectionOk(ILogWriter logWriter);

        /// <summary>
        /// Sends a transaction to supplier system.
        /// </summary>
        /// <param name="transaction">The transaction to send.</param>
        /// <param name="units">The units to be sent in the order.</param>
        /// <param name="dataContext">The data context.</param>
        /// <param name="logWriter">object to write messages to</param>
        /// <param name="progress">object to report progress to</param>
        /// <param name="messageService">object to report warnings on</param>
        /// <returns>Whether or not the transaction was sent.</returns>
        bool SendTransaction(Transaction transaction,
                             IEnumerable<UnitWrapper> units,
                             ISalesDataContext dataContext,
                             ILogWriter logWriter,
                             IProgressContext progress,
                             Common.UI.ServiceLocator.IMessage messageService);

        /// <summary>
        /// Sends a transaction union to supplier system.
        /// </summary>
        /// <param name="transactionUnion">The transaction union to send.</param>
        /// <param name="units">The units to be sent in the order.</param>
        /// <param name="dataContext">The data context.</param>
        /// <param name="logWriter">object to write messages to</param>
        /// <param name="progress">object to report progress to</param>
        /// <param name="messageService">object to report warnings on</param>
        /// <returns>Whether or not the transaction was sent.</returns>
        bool SendTransactionUnion(TransactionUnion transactionUnion,
                                  IDictionary<Transaction, IList<UnitWrapper>> units,
                                  ISalesDataContext dataContext,
                                  ILogWriter logWriter,
                                  IProgressContext progress,
                                  Common.UI.ServiceLocator.IMessage messageService);

        /// <summary>
        /// Sends a transaction's attachments to supplier system.
        /// </summary>
        /// <param name="transaction">The transaction to send.</param>
        /// <param name="context">The data context.</param>
        void SendTransactionAttachments(Transaction transaction, ISalesDataContext context);

        /// <summary>
        /// Sends a transaction's attachments to supplier system.
        /// </summary>
        /// <param name="transactionUnion">The transaction to send.</param>
        /// <param name="context">The data context.</param>
        void SendTransactionUnionAttachments(TransactionUnion transactionUnion, ISalesDataContext context);

        /// <summary>
        /// Sends a single transaction attachment to supplier.
        /// </summary>
        /// <param name="attachment">The attachment.</param>
        /// <param name="context">The data context.</param>
        /// <param name="logWriter">The log writer.</param>
        /// <param name="progress">The progress indicator.</param>
        void SendTransactionAttachment(TransactionAttachment attachment, ISalesDataContext context, ILogWriter logWriter, IProgressContext progress);

        /// <summary>
        /// Gets the state of the given transaction.
        /// </summary>
        /// <param name="additionalStateStr">Additional information about the state.</param>
        /// <param name="guid">the id of the transaction as given the system</param>
        /// <returns>the status for the given transaction</returns>
        TransactionComState GetTransactionState(out string additionalStateStr, Guid guid);

        /// <summary>
        /// Gets Dlt Notificaitons.
        /// </summary>
        /// <param name="logWriter">The logWriter.</param>
        /// <returns>A collection of notifications</returns>
        IEnumerable<DltNotificationCom> GetDltNotifications(ILogWriter logWriter);

        /// <summary>
        /// Gets the sending specific terms from the supplier systems.
        /// </summary>
        /// <param name="logWriter">The logWriter.</param>
        /// <returns>The specific terms.</returns>
        string GetSendingTerms(ILogWriter logWriter);
    }

    /// <summary>
    /// Holds any description of what error occured in
    /// the processing of a transaction
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "TransactionComErrors", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Reviewed. Suppression is OK here.")]
    public enum TransactionComErrors
    {
        /// <summary>
        /// No errors so far
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllOk,

        /// <summary>
        /// The transaction already exists
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TransactionAlreadyExists,

        /// <summary>
        /// A problem with the user data given
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidUser,

        /// <summary>
        /// The system can't handle room quantities
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RoomQuantityNotSupported,

        /// <summary>
        /// An unknown error occured.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 99
    }

    /// <summary>
    /// A enumeration holding states from TransactionState.
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "TransactionComState", Namespace = "http://schemas.datacontract.org/2004/07/NormeRaService")]
    public enum TransactionComState
    {
        /// <summary>
        /// Unknown state
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,

        /// <summary>
        /// The transaction has been received and is in the queue for calculation.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Queued = 1,

        /// <summary>
        /// the transaction has been received and is currently being calculated.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Processing = 2,

        /// <summary>
        /// The transaction has been received and is waiting for the calculation to be approved.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Processed = 3,

        /// <summary>
        /// The transaction received has an error in an unit.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CalculationError = 4,

        /// <summary>
        /// An internal error has occured in the service. Normally this indicate that the service has a bug
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 5
    }
}
