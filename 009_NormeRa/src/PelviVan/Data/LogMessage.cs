/*
 * Creates log entries either from plain text or from a coded form that is turned into a localized
 * sentence only when it is read. The coded form is "=" followed by a message type and its
 * arguments, all joined by "|"; LogString splits it back, looks up a translated format string for
 * the type and fills in up to five arguments. Both constructors cap the stored text at 498
 * characters, and every new entry gets a fresh Guid and the current local time. Copy and
 * ArchiveClone produce a new entry with a new Id but the same date and text.
 */
using System;
using System.Runtime.Serialization;
using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data
{
    [DataContract(IsReference = true), KnownType(typeof(TransactionStateChangeLogMessage)),
     KnownType(typeof(TransactionSentLogMessage))]
    public partial class LogMessage
    {
        /// <summary>
        /// Runs before any object initializer, so CreateLogMessage and Copy overwrite the Id and
        /// Date set here.
        /// </summary>
        protected LogMessage()
        {
            Id = Guid.NewGuid();
            Date = DateTime.Now;
        }

        internal LogMessage(string message) : this()
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // Longer text is cut to 495 characters plus "...", giving 498 stored characters.
            if (message.Length > 500)
            {
                message = message.Substring(0, 495) + "...";
            }

            Message = message;
        }

        internal LogMessage(string logMessageType, params string[] args) : this()
        {
            // With args null the result starts "=Type|" with an empty trailing part, which
            // GetLogString passes to the format string as one empty argument.
            var argsStr = args != null ? string.Join("|", args) : string.Empty;
            // Example: ("OrderSent") stores "=OrderSent|", while ("TransactionAttachmentSent",
            // "a.pdf", "S1") stores "=TransactionAttachmentSent|a.pdf|S1".
            var messageStr = $"={logMessageType}|{argsStr}";
            // Truncation can cut through an argument, so the last part read back by GetLogString
            // may end in "...".
            if (messageStr.Length > 500)
            {
                messageStr = messageStr.Substring(0, 495) + "...";
            }

            Message = messageStr;
        }

        public virtual LogMessage Copy()
        {
            // Relationships to Transaction and TransactionUnion are not set on the copy.
            return new LogMessage
            {
                Id = Guid.NewGuid(),
                Date = Date,
                Message = Message
            };
        }

        public virtual string LogString
        {
            // Recomputed on each read, so the text follows the current language of
            // LanguageDictionary.Current.
            get { return GetLogString(Message); }
        }

        private static string GetLogString(string messageStr)
        {
            // Text without a leading "=" is shown as stored.
            if (!messageStr.StartsWith("="))
            {
                return messageStr;
            }

            // TrimStart removes every leading "=", not just the first.
            messageStr = messageStr.TrimStart('=');
            var parts = messageStr.Split('|');
            if (parts.Length > 0)
            {
                var locMsg = GetLocalizedLogMessage(parts[0]);
                // Only parts 1 to 5 are used; any further parts are dropped. Example:
                // "TransactionAttachmentSent|a.pdf|S1" gives three parts and formats "Attachment
                // 'a.pdf' sent to supplier 'S1'".
                if(parts.Length > 5)
                {
                    return string.Format(locMsg, parts[1], parts[2], parts[3], parts[4], parts[5]);
                }

                if (parts.Length > 4)
                {
                    return string.Format(locMsg, parts[1], parts[2], parts[3], parts[4]);
                }
                if (parts.Length > 3)
                {
                    return string.Format(locMsg, parts[1], parts[2], parts[3]);
                }
                if (parts.Length > 2)
                {
                    return string.Format(locMsg, parts[1], parts[2]);
                }
                if (parts.Length > 1)
                {
                    return string.Format(locMsg, parts[1]);
                }
                if (parts.Length == 1)
                {
                    return locMsg;
                }
            }

            return messageStr;
        }

        /// <summary>
        /// Each known type is translated by its own key, with an English format string given as the
        /// last argument; an unknown type is returned unchanged and then used as its own format
        /// string.
        /// </summary>
        private static string GetLocalizedLogMessage(string logMessageType)
        {
            switch (logMessageType)
            {
                case "TransactionUnion_Created":
                    return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.LogMessage.TransactionUnion.Created", "Text",
                        "Created with {0} transactions. Transaction numbers: {1}");
                case "TransactionUnion_TransactionAdded":
                    return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.LogMessage.TransactionUnion.TransactionAdded",
                        "Text", "Transaction added {0}");
                case "TransactionUnion_TransactionRemoved":
                    return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.LogMessage.TransactionUnion.TransactionRemoved",
                        "Text", "Transaction removed {0}");

                case "TransactionUnion_MainTransactionChanged":
                    return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.LogMessage.TransactionUnion.MainTransactionChanged",
                        "Text", "Main transaction changed {0}");
                case "TransactionAttachmentSent":
                    return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.LogMessage.TransactionAttachmentSent", "Text",
                        "Attachment '{0}' sent to supplier '{1}'");
                case "OfferSent":
                    return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.LogMessage.OfferSent", "Text", "Offer sent");
                case "OrderAgreementSent":
                    return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.LogMessage.OrderAgreementSent", "Text",
                        "Order agreement sent");
                case "OrderInformationNoteSent":
                    return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.LogMessage.OrderInformationNoteSent", "Text",
                        "Order information note sent");
                case "OrderSent":
                    return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.LogMessage.OrderSent", "Text", "Order sent");
            }

            return logMessageType;
        }

        public virtual object ArchiveClone()
        {
            // Goes through the virtual Copy, so a subclass that overrides Copy is archived as that
            // subclass.
            return Copy();
        }
    }
}
