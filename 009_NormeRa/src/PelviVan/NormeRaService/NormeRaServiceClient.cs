using System;
using System.IO;
using System.ServiceModel;

namespace NormeRa.PelviVan.NormeRaService
{
    /// <summary>
    /// Client of a supplier's NormeRa service. The parameterless constructor takes the endpoint
    /// named by the contract "NormeRaService.INormeRaService" from the application config; callers
    /// then point it at the supplier's address.
    /// </summary>
    public class NormeRaServiceClient : ClientBase<INormeRaService>, INormeRaService
    {
        public NormeRaServiceClient()
        {
        }

        public Guid SubmitTransaction(out TransactionComErrors errorCode, TransactionCom transactionCom)
        {
            return Channel.SubmitTransaction(out errorCode, transactionCom);
        }

        public TransactionComState GetTransactionState(out string additionalStateStr, Guid transactionGuid)
        {
            return Channel.GetTransactionState(out additionalStateStr, transactionGuid);
        }

        UploadFileResponse INormeRaService.SendTransactionAttachment(UploadFileRequest request)
        {
            return Channel.SendTransactionAttachment(request);
        }

        /// <summary>
        /// Streams one attachment of a sent transaction to the service.
        /// </summary>
        /// <param name="fileName">The attachment's file name.</param>
        /// <param name="transactionId">The local id of the transaction.</param>
        /// <param name="serviceSideTransactionId">The id the service gave the sent order.</param>
        /// <param name="fileByteStream">The file content; it is read to the end.</param>
        public UploadFileResponse SendTransactionAttachment(string fileName, Guid transactionId, Guid serviceSideTransactionId, Stream fileByteStream)
        {
            var request = new UploadFileRequest
            {
                FileName = fileName,
                TransactionId = transactionId,
                ServiceSideTransactionId = serviceSideTransactionId,
                FileByteStream = fileByteStream
            };
            return ((INormeRaService)this).SendTransactionAttachment(request);
        }

        public DltNotificationCom[] GetDltNotifications()
        {
            return Channel.GetDltNotifications();
        }

        public string GetServiceVersion()
        {
            return Channel.GetServiceVersion();
        }

        public string GetSendingTerms()
        {
            return Channel.GetSendingTerms();
        }
    }

    /// <summary>
    /// A streamed attachment upload: the identifying values travel as headers, the file as the
    /// only body member.
    /// </summary>
    [MessageContract(WrapperName = "UploadFileRequest", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class UploadFileRequest
    {
        [MessageHeader(Namespace = "http://tempuri.org/")]
        public string FileName;

        [MessageHeader(Namespace = "http://tempuri.org/")]
        public Guid TransactionId;

        [MessageHeader(Namespace = "http://tempuri.org/")]
        public Guid ServiceSideTransactionId;

        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)]
        public Stream FileByteStream;
    }

    /// <summary>
    /// Whether the service created or stored the attachment, and its reference to it.
    /// </summary>
    [MessageContract(WrapperName = "UploadFileResponse", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class UploadFileResponse
    {
        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)]
        public bool IsUploaded;

        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 1)]
        public string Reference;
    }

    /// <summary>
    /// The supplier's service reports a version outside the range this program can talk to.
    /// </summary>
    [Serializable]
    public class IncompatibleSalesServiceException : Exception
    {
        public IncompatibleSalesServiceException(string serviceName, Version minVersion, Version maxVersion, Version serviceVersion)
            : base(string.Format("The service of '{0}' has version {1}, but only versions {2} to {3} are supported.", serviceName, serviceVersion, minVersion, maxVersion))
        {
            ServiceVersion = serviceVersion;
        }

        public Version ServiceVersion { get; }
    }
}
