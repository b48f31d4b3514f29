/*
 * Represents one transaction as a leaf row in the order data grid, with display fields copied from
 * constructor arguments and later from Transaction entities. Selecting the row creates its own
 * data context and an editor view model over the loaded transaction, and deselecting detaches,
 * disposes and clears both. OnSelected must therefore run before OnDeselected, and
 * UpdateLastOpened saves only while a context exists. The row listens for TransactionChanged
 * messages and refreshes itself when one carries a transaction with its id. For a union member
 * that is not the main transaction, the status text and state read as null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Common.UI.Helpers;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using Common.UI.ServiceLocator;
using System.Collections;
using NormeRa.Reporting;
using CommonUI = Common.UI;
using NormeRa.ViewModels.OrderSettings.TransactionEditor;
using NormeRa.UserManagement;

namespace NormeRa.ViewModels.OrderSettings
{
    public class TransactionDataGridItem : ViewModelBase, ITreeCollectionItem, IOrderDataGridItem, IListener
    {
        #region Private fields
        private readonly Guid _transactionId;
        private readonly Guid? _transactionUnionId;

        private int _level;

        private bool _isMainUnionTransaction;
        private string _customerName;
        private TransactionState _transactionState;
        private Transaction.StatusEnum _status;
        private TransactionEditorViewModel _data;
        private readonly ISalesDataContextFactory _dataContextFactory;
        private readonly IUser _loggedInUser;
        private DateTime? _lastOpened;
        private int _order;
        private readonly IReportManager _reportManager;
        #endregion

        /// <summary>
        /// Only loggedInUser is checked for null. The other values go through the property setters,
        /// so the notifying ones raise change events during construction.
        /// </summary>
        public TransactionDataGridItem(Guid transactionId, Guid? transactionUnionId, long transactionNumber, int order, string customerName, string title, Transaction.StatusEnum sentStatus, TransactionState transactionState, DateTime dateCreated, DateTime? lastOpened, bool isMainUnionTransaction, ISalesDataContextFactory dataContextFactory, IUser loggedInUser, IReportManager reportManager, OrderViewMode viewMode)
        {
            if (loggedInUser == null)
            {
                throw new ArgumentNullException("loggedInUser");
            }

            _transactionId = transactionId;
            _transactionUnionId = transactionUnionId;
            _dataContextFactory = dataContextFactory;
            _loggedInUser = loggedInUser;
            _reportManager = reportManager;

            Order = order;
            TransactionNumber = transactionNumber;
            CustomerName = customerName;
            Title = title;
            Status = sentStatus;
            DateCreated = dateCreated;
            LastOpened = lastOpened;
            IsMainUnionTransaction = isMainUnionTransaction;
            TransactionState = transactionState;
            OrderViewMode = viewMode;

            // Registration routes TransactionChanged messages to ReceiveMessage, which keeps this
            // row in step with edits made elsewhere.
            Messenger.Register(this, PublicMessages.TransactionChanged);
        }

        #region ITreeCollectionItem implementation

        public ITreeCollectionItem ParentItem
        {
            // The row never has a parent, and the setter discards whatever is assigned, so the
            // grid treats every row as top level.
            get { return null; }
            set { }
        }

        public IEnumerable<ITreeCollectionItem> Children
        {
            get { yield break; }
        }

        public bool HasChildren
        {
            get { return false; }
        }
        #endregion
        /// <summary>
        /// Context is non-null only between OnSelected and OnDeselected, and the row owns it and
        /// disposes it.
        /// </summary>
        internal ISalesDataContext Context { get; private set; }

        public Guid TransactionId
        {
            get { return _transactionId; }
        }

        public void RefreshChildren()
        {
            // Nothing to do here...
        }

        public Transaction.StatusEnum Status
        {
            get { return _status; }
            internal set
            {
                _status = value;
                // It raises SentStatus rather than Status because the grid binds to the derived
                // SentStatus text.
                OnPropertyChanged("SentStatus");
            }
        }

        public bool IsExpanded { get; set; }

        public int Level
        {
            get { return _level; }
            set
            {
                _level = value;
                OnPropertyChanged("Level");
                // Padding is derived from Level, so both must notify. For example, Level 2 gives a
                // Padding of 40.
                OnPropertyChanged("Padding");
            }
        }

        public long TransactionNumber
        {
            get; private set;
        }

        public long Order
        {
            // These auto-properties raise no notification of their own, so Refresh raises them
            // explicitly after assigning.
            get; private set;
        }

        public string CustomerName
        {
            get { return _customerName; }
            private set
            {
                _customerName = value;
                OnPropertyChanged("CustomerName");
            }
        }

        public String Title
        {
            get; private set;
        }

        public string SentStatus
        {
            get
            {
                // A union member that is not the main transaction shows no status text. A
                // transaction outside any union, or the main one, shows the text for Status.
                return (_transactionUnionId != null && !IsMainUnionTransaction) ? null : Transaction.GetStatusText(Status);
            }
        }

        public TransactionState TransactionState
        {
            get
            {
                // The same rule applies here. Because CanSend reads this getter, a null here
                // blocks NewTransaction sends for non-main union members.
                return (_transactionUnionId != null && !IsMainUnionTransaction) ? null : _transactionState;
            }
            private set
            {
                _transactionState = value;
                OnPropertyChanged("TransactionState");
            }
        }

        public DateTime DateCreated
        {
            get; private set;
        }

        public double Padding
        {
            get
            {
                return 20 * Level;
            }
        }

        public bool IsMainUnionTransaction
        {
            get { return _isMainUnionTransaction; }
            internal set
            {
                _isMainUnionTransaction = value;
                OnPropertyChanged("IsMainUnionTransaction");
            }
        }

        public void OnSelected()
        {
            // Each selection creates a fresh context, and the editor below shares it, so edits
            // made in the editor are saved through it.
            Context = _dataContextFactory.Create();

            Transaction transaction = Context.TransactionRepository.GetById(TransactionId);
       
            Data = new TransactionEditorViewModel(transaction, Context, _dataContextFactory, _loggedInUser, _reportManager, Services.Get<IPublicSettings>().SendingDoesNotLockTransactions, OrderViewMode);
        }
        
        public void OnDeselected()
        {
                // This requires a prior OnSelected, because Context is used without a null check.
                // Entities are detached before the context is disposed.
                Context.DetachAllEntities();
                Context.Dispose();
                Data = null;
                Context = null;
        }

        
        public DateTime? LastOpened
        {
            get { return _lastOpened; }
            private set
            {
                _lastOpened = value;
                OnPropertyChanged("LastOpened");
            }
        }

        public void UpdateLastOpened(DateTime dateTime)
        {
           // When the row is not selected, the call does nothing. Otherwise the date goes onto the
           // tracked entity, is saved, and only then is shown.
           if (Context != null)
            {
                Data.Transaction.LastOpened = dateTime;
                Context.SaveChangesSilent();

                LastOpened = dateTime;
            }
        }

        public OrderViewMode OrderViewMode { get; set; }
        public TransactionEditorViewModel Data
        {
            get { return _data; }
            private set
            {
                _data = value;
                OnPropertyChanged("Data");
            }
        }

      
        public object ReceiveMessage(Message message, object param)
        {
            if (message == PublicMessages.TransactionChanged)
            {
                var transaction = param as Transaction;
                // Messages for other transactions, or ones with a non-Transaction parameter, are
                // ignored. The return value is always null.
                if (transaction != null && transaction.Id == _transactionId)
                {
                    Refresh(transaction);
                }
            }

            return null;
        }

        internal void Refresh(Transaction transaction)
        {
            TransactionNumber = transaction.TransactionNumber;
            OnPropertyChanged("TransactionNumber");
            Order = transaction.Order;
            OnPropertyChanged("Order");
            // CustomerName, Status and IsMainUnionTransaction notify inside their setters, so they
            // need no explicit OnPropertyChanged here.
            CustomerName = transaction.Customer.Name1;
            Title = transaction.Name;
            OnPropertyChanged("Title");
            Status = (Transaction.StatusEnum)transaction.Status;
            DateCreated = transaction.DateAdded;
            OnPropertyChanged("DateCreated");
            // IsMainUnionTransaction is set before TransactionState so that the null rule below
            // uses the updated value. _transactionUnionId still comes from the constructor and is
            // not refreshed.
            IsMainUnionTransaction = transaction.TransactionUnion != null && transaction.TransactionUnion.MainTransaction == transaction;

            TransactionState = (_transactionUnionId != null && !IsMainUnionTransaction) ? null : transaction.State;
        }

   
        /// <summary>
        /// For example, a row at Level 1 that is not main returns false. An advanced send type
        /// returns true whatever the status. A NewTransaction send with Status Sent and a sendable
        /// state returns true only when SendingDoesNotLockTransactions is set.
        /// </summary>
        internal bool CanSend(Transaction.SendTransactionType sendType)
        {
            if (Level > 0 && !IsMainUnionTransaction)
            {
                return false;
            }

            if (sendType != Transaction.SendTransactionType.NewTransaction)
            {
                // When one of the advanced send types are specified don't show these menuitems based on the statuscode
                return true;
            }

            // At Level 0 a non-main union member also stops here, because its TransactionState
            // getter returns null.
            if (TransactionState == null || !TransactionState.CanSend)
            {
                return false;
            }

            // NotSent, Error and CalculationError can always be sent. Any other status can be sent
            // only when sending does not lock transactions.
            if (Status == Transaction.StatusEnum.NotSent || Status == Transaction.StatusEnum.Error || Status == Transaction.StatusEnum.CalculationError)
            {
                return true;
            }
            else
            {
                if (Services.Get<IPublicSettings>().SendingDoesNotLockTransactions)
                {
                    return true;
                }
            }

            return false;
        }

      
    }

}
