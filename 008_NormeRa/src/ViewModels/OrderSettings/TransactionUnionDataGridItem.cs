/*
 * Represents one transaction union as a row in a tree grid, holding its display fields and the
 * transaction rows shown under it. Selecting the row opens a fresh data context and an editor view
 * model, and deselecting it detaches, disposes and clears both. Messenger messages about the union
 * or its main transaction refresh the displayed fields. Calls that need the loaded editor, such as
 * UpdateLastOpened and AddTransactionToUnion, work only between OnSelected and OnDeselected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.UI.Helpers;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.ViewModels.OrderSettings.TransactionUnionEditor;
using System.Linq.Expressions;

namespace NormeRa.ViewModels.OrderSettings
{
    public class TransactionUnionDataGridItem : ViewModelBase, ITreeCollectionItem, IOrderDataGridItem, IListener
    {
        private readonly Guid _transactionUnionId;
        private readonly ISalesDataContextFactory _contextFactory;
        /// <summary>
        /// Owned list of child rows; AddTransactionToUnion may add to it, and removes the row again
        /// when adding fails.
        /// </summary>
        private readonly List<TransactionDataGridItem> _children;

        /// <summary>
        /// Set only between OnSelected and OnDeselected, and null outside that window.
        /// </summary>
        internal ISalesDataContext Context { get; private set; }

        private TransactionUnionEditorViewModel _data;
        private bool _isExpanded;
        private string _title;
        private string _customerName;
        private long _transactionNumber;
        private TransactionState _transactionState;
        private DateTime _dateCreated;
        private Transaction.StatusEnum _status;
        private DateTime? _lastOpened;
        private ITreeCollectionItem _parentItem;

        public TransactionUnionDataGridItem(Guid transactionUnionId, long transactionNumber, string customerName, string title, Transaction.StatusEnum sentStatus, TransactionState transactionState, DateTime dateCreated, DateTime? lastOpened, IEnumerable<TransactionDataGridItem> children, ISalesDataContextFactory contextFactory, OrderViewMode viewMode)
        {
            _transactionUnionId = transactionUnionId;
            _contextFactory = contextFactory;
            TransactionNumber = transactionNumber;
            CustomerName = customerName;
            Title = title;
            Status = sentStatus;
            TransactionState = transactionState;
            DateCreated = dateCreated;
            LastOpened = lastOpened;
            // Copies the children into this row's own list, so later additions don't touch the
            // caller's sequence.
            _children = children.ToList();
            OrderViewMode = viewMode;
            // Registers for both messages for every union row; ReceiveMessage then filters them by
            // id.
            Messenger.Register(this, PublicMessages.TransactionUnionChanged);
            Messenger.Register(this, PublicMessages.TransactionChanged);
        }

        /// <summary>
        /// Formats as title followed by the creation date in parentheses, using the current culture
        /// for the date.
        /// </summary>
        public override string Display => String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} ({1})", Title, DateCreated);

        public Guid TransactionUnionId => _transactionUnionId;

        public ITreeCollectionItem ParentItem
        {
            get { return _parentItem; }
            set
            {
                _parentItem = value;
                OnPropertyChanged("ParentItem");
            }
        }

        public IEnumerable<ITreeCollectionItem> Children => _children;

        /// <summary>
        /// Reported as true even when the child list is empty.
        /// </summary>
        public bool HasChildren => true;

        public void RefreshChildren()
        { }

        public Transaction.StatusEnum Status
        {
            get { return _status; }
            internal set
            {
                _status = value;
                // Raises a change for SentStatus, whose text is derived from this value.
                OnPropertyChanged("SentStatus");
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public int Level { get; set; }

        public long TransactionNumber
        {
            get { return _transactionNumber; }
            private set
            {
                _transactionNumber = value;
                OnPropertyChanged("TransactionNumber");
            }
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

        public string Title
        {
            get { return _title; }
            private set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string SentStatus => Transaction.GetStatusText(Status);

        public DateTime DateCreated
        {
            get { return _dateCreated; }
            set
            {
                _dateCreated = value;
                OnPropertyChanged("DateCreated");
            }
        }

        public TransactionState TransactionState
        {
            get { return _transactionState; }
            private set
            {
                _transactionState = value;
                OnPropertyChanged("TransactionState");
            }
        }

        /// <summary>
        /// Indents by 20 per tree level, so a row at Level 1 gets a padding of 20.
        /// </summary>
        public double Padding => Level * 20;
        public bool IsMainUnionTransaction => false;

        /// <summary>
        /// Opens a new context on each selection and loads the union into an editor that starts on
        /// its general tab.
        /// </summary>
        public void OnSelected()
        {
            Context = _contextFactory.Create();
            var union = Context.TransactionUnionRepository.GetById(TransactionUnionId);

            Data = new TransactionUnionEditorViewModel(union, Context, OrderViewMode);
            Data.GeneralTabViewModel.IsSelected = true;
        }

        /// <summary>
        /// Uses Context directly, so it needs a preceding OnSelected; entities are detached before
        /// the context is disposed.
        /// </summary>
        public void OnDeselected()
        {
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

        /// <summary>
        /// Does nothing while the row is not selected; otherwise the date is written to the loaded
        /// entity, saved, and only then shown on the row.
        /// </summary>
        public void UpdateLastOpened(DateTime dateTime)
        {
            if (Context != null)
            {
                Data.TransactionUnion.LastOpened = dateTime;
                Context.SaveChangesSilent();
                LastOpened = dateTime;
            }
        }

        public OrderViewMode OrderViewMode { get; set; }

        public TransactionUnionEditorViewModel Data
        {
            get { return _data; }
            private set
            {
                _data = value;
                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// Union messages match on this union's id; transaction messages only when the transaction
        /// is the main one among this row's children. The return value is always null.
        /// </summary>
        public object ReceiveMessage(Message message, object param)
        {
            if (message == PublicMessages.TransactionUnionChanged)
            {
                var transactionUnion = param as TransactionUnion;
                if (transactionUnion?.Id == _transactionUnionId)
                {
                    Refresh(transactionUnion);

                }
            }
            else if (message == PublicMessages.TransactionChanged)
            {
                var transaction = param as Transaction;
                // The cast holds because the child list only holds TransactionDataGridItem rows.
                if (transaction != null && Children.Cast<TransactionDataGridItem>().Any(o => o.IsMainUnionTransaction && o.TransactionId == transaction.Id))
                {
                    Refresh(transaction);
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the summary fields the grid shows from the main transaction, with the customer
        /// shown by Name1.
        /// </summary>
        private void Refresh(Transaction mainTransaction)
        {
            TransactionNumber = mainTransaction.TransactionNumber;
            CustomerName = mainTransaction.Customer.Name1;
            Status = (Transaction.StatusEnum)mainTransaction.Status;
            TransactionState = mainTransaction.State;
        }

        /// <summary>
        /// A union change also refreshes the fields taken from its main transaction.
        /// </summary>
        private void Refresh(TransactionUnion transactionUnion)
        {
            Title = transactionUnion.Name;
            DateCreated = transactionUnion.DateCreated;
            Refresh(transactionUnion.MainTransaction);
        }

        /// <summary>
        /// For a new transaction, sending is allowed when the state allows it and the status is
        /// NotSent. When the status is something else and the SendingDoesNotLockTransactions
        /// setting is on, sending is allowed whatever the state. For example, a union that was
        /// already sent can be sent again with that setting on. Every other send type is allowed.
        /// </summary>
        internal bool CanSend(Transaction.SendTransactionType sendType)
        {
            switch (sendType)
            {
                case Transaction.SendTransactionType.NewTransaction:
                    {
                        var canSend = TransactionState.CanSend && Status == Transaction.StatusEnum.NotSent;

                        if (Status != Transaction.StatusEnum.NotSent && Services.Get<IPublicSettings>("CanSend", "D:\\BuildAgent\\work\\8cb7be7996c8e0c6\\NormeRa.MainUI\\ViewModels\\OrderSettings\\TransactionUnionDataGridItem.cs", 278).SendingDoesNotLockTransactions)
                        {
                            canSend = true;
                        }

                        return canSend;
                    }
                default:
                    return true;
            }
        }

        /// <summary>
        /// Needs the editor loaded by OnSelected.
        /// </summary>
        public void AddTransactionToUnion(TransactionDataGridItem transactionDataGridItem)
        {
            if (Data == null)
                throw new InvalidOperationException("Cannot add transaction since data not loaded");
            
            try
            {
                var t = Context.TransactionRepository.GetById(transactionDataGridItem.TransactionId);
                // The row is moved to level 1 and added before the entity change is saved, so the
                // rollback below can undo both.
                transactionDataGridItem.Level = 1;
                _children.Add(transactionDataGridItem);
                Data.TransactionUnion.AddTransaction(t);
                Context.SaveChanges();                    
            }
            catch (InvalidOperationException)
            {
                // On an InvalidOperationException the row returns to level 0 and leaves the child
                // list before the exception is rethrown.
                transactionDataGridItem.Level = 0;
                _children.Remove(transactionDataGridItem);
                throw;
            }
        }
    }
}
