/*
 * Provides an error collector and a set of shared message instances with payload types for changes
 * to a unit. ErrorContainer stores errors in a queue, so a reader gets them back first-in
 * first-out in the order AddError received them. PublicMessages creates each Message once as a
 * static readonly field, so senders and receivers refer to the same object. The nested parameter
 * classes carry the transaction id, the unit's display text and the old and new value of a
 * quantity, a group or a removed flag.
 */
using System;
using System.Collections.Generic;
using Common.UI.MVVM;

namespace NormeRa.PelviVan
{
    /// <summary>
    /// Because this is a Queue&lt;string&gt;, duplicate and null errors are kept as given, and each
    /// AddError call adds one entry at the tail.
    /// </summary>
    public class ErrorContainer : Queue<string>, IErrorContainer
    {
        public ErrorContainer()
        {

        }

        public void AddError(string error)
        {
            Enqueue(error);
        }
    }
    public class PublicMessages
    {
        public static readonly Message SettingsSavedMessage = new Message("SettingsSavedMessage");
        public static readonly Message ContextSaved = new Message("ContextSaved");
        public static readonly Message UserLoggedOutMessage = new Message("UserLoggedOutMessage");

        public static readonly Message TransactionChanged = new Message("TransactionChanged");
        public static readonly Message TransactionUnionChanged = new Message("TransactionUnionChanged");
        public static readonly Message RefreshOrders = new Message("RefreshOrders");

        public static readonly Message SelectedTransactionChanged = new Message("SelectedTransactionChanged");

        public static readonly Message UnitQtyChanged = new Message("UnitQtyChanged");
        public static readonly Message UnitGroupChanged = new Message("UnitGroupChanged");
        public static readonly Message UnitIsRemovedChanged = new Message("UnitIsRemovedChanged");

        public class UnitQtyChangedParams
        {
            /// <summary>
            /// Rejects a null unitDisplay and an empty transaction id. The values themselves are
            /// not checked, so OldValue may equal NewValue.
            /// </summary>
            public UnitQtyChangedParams(Guid transactionId, string unitDisplay, double oldValue, double newValue)
            {
                if (unitDisplay == null) throw new ArgumentNullException("unitDisplay");
                if (transactionId == Guid.Empty) throw new ArgumentOutOfRangeException("transactionId");
                TransactionId = transactionId;
                UnitDisplay = unitDisplay;
                OldValue = oldValue;
                NewValue = newValue;
            }

            /// <summary>
            /// Every property has a private setter, so a parameter object cannot change after it is
            /// constructed.
            /// </summary>
            public Guid TransactionId { get; private set; }
            public double OldValue { get; private set; }
            public double NewValue { get; private set; }
            public string UnitDisplay { get; private set; }
        }
        public class UnitGroupChangedParams
        {
            /// <summary>
            /// Only unitDisplay is null-checked here, so the old and new group strings may be null.
            /// </summary>
            public UnitGroupChangedParams(Guid transactionId, string unitDisplay, string oldValue, string newValue)
            {
                if (unitDisplay == null) throw new ArgumentNullException("unitDisplay");
                if (transactionId == Guid.Empty) throw new ArgumentOutOfRangeException("transactionId");
                TransactionId = transactionId;
                UnitDisplay = unitDisplay;
                OldValue = oldValue;
                NewValue = newValue;
            }

            public Guid TransactionId { get; private set; }
            public string OldValue { get; private set; }
            public string NewValue { get; private set; }
            public string UnitDisplay { get; private set; }
        }
        public class UnitIsRemovedChangedParams
        {
            /// <summary>
            /// Applies the same two checks as the other parameter classes. The flag pair can be any
            /// combination, including no change.
            /// </summary>
            public UnitIsRemovedChangedParams(Guid transactionId, string unitDisplay, bool oldValue, bool newValue)
            {
                if (unitDisplay == null) throw new ArgumentNullException("unitDisplay");
                if (transactionId == Guid.Empty) throw new ArgumentOutOfRangeException("transactionId");
                TransactionId = transactionId;
                UnitDisplay = unitDisplay;
                OldValue = oldValue;
                NewValue = newValue;
            }

            public Guid TransactionId { get; private set; }
            public bool OldValue { get; private set; }
            public bool NewValue { get; private set; }
            public string UnitDisplay { get; private set; }
        }
    }

}
