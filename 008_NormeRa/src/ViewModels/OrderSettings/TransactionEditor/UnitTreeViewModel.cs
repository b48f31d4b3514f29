/*
 * Backs the units tab of the transaction editor. It builds a tree of the transaction's top-level
 * units on a background task, offers the transaction's group hierarchy flattened with indents, and
 * collects warnings about unit edits that the pricing rows do not yet reflect. Tree builds go
 * through Reset, which runs on first selection, on refresh, when grouping changes, and when the
 * context changes once a tree exists; Reset is skipped while a build is running. Warnings arrive
 * as messenger messages filtered to this transaction. They are cleared when pricing rows are
 * regenerated for it or when the user dismisses them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.UI.Helpers;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.Helpers;
using NormeRa.Pricing;
using NormeRa.ViewModels.SettingViewModels.Auxiliary;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.OrderSettings.TransactionEditor
{
    public class UnitTreeViewModel : TabViewModel, IListener
    {
        private Collection<PricingType> _pricingTypes;
        private Collection<GroupWrapper> _groups;
        private ISalesDataContext _context;
        private TreeCollectionManager<IUnitTreeItem> _tree;
        private ICommand _refreshCommand;
        private bool _isReadOnly;
        /// <summary>
        /// Defaults to true, so the first tree built groups similar items.
        /// </summary>
        private bool _groupSimilarItems = true;
        private bool _treeIsLoading;
        /// <summary>
        /// Holds the running tree build. The continuation sets it to null, so Dispose only waits on
        /// a build that is still in flight.
        /// </summary>
        private Task<TreeCollectionManager<IUnitTreeItem>> _loadingTask;
        private ICommand _dismissWarningsCommand;

        /// <summary>
        /// Context is assigned while no tree exists, so construction never starts a build. The four
        /// registrations feed ReceiveMessage.
        /// </summary>
        public UnitTreeViewModel(Transaction transaction, ISalesDataContext context, bool isReadOnly)
        {
            IsReadOnly      = isReadOnly;
            Transaction     = transaction;
            Context         = context;
            Warnings        = new ObservableCollection<string>();
            
            Messenger.Register(this, PublicMessages.UnitGroupChanged);
            Messenger.Register(this, PublicMessages.UnitQtyChanged);
            Messenger.Register(this, PublicMessages.UnitIsRemovedChanged);
            Messenger.Register(this, RoomRowProvider.PricingRowsRegenerated);
        }

        public override string Display
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionView.TabUnits", "Header", "Units"); }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            private set
            {
                _isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        public Transaction Transaction { get; private set; }

        public ISalesDataContext Context
        {
            get { return _context; }
            // A new context triggers a rebuild only once a tree exists, so the first build still
            // waits for the tab to be selected.
            set
            {
                _context = value;
                if (_tree != null)
                {
                    Reset();
                }
            }
        }

        public bool GroupSimilarItems
        {
            get { return _groupSimilarItems; }
            set
            {
                _groupSimilarItems = value;
                OnPropertyChanged("GroupSimilarItems");
                // Rebuilds with the new setting. If a build is already running, Reset returns at
                // once and no second build starts.
                Reset();
            }
        }

        public TreeCollectionManager<IUnitTreeItem> Tree
        {
            get { return _tree; }
            set
            {
                _tree = value; 
                OnPropertyChanged("Tree");
            }
        }

        /// <summary>
        /// Starts from groups with no parent, sorted by name, and walks each subtree depth-first.
        /// Example: root A with child B, which has child C, gives A at indent 0, B at 4 and C at 8.
        /// Children keep their own collection order, and only the roots are sorted.
        /// </summary>
        public void LoadGroups()
        {
            var list = Transaction.TransactionSettingsSnapshot.Groups.Where(o => o.Parent == null).OrderBy(o => o.Name).ToList();
            _groups = new Collection<GroupWrapper>();
            foreach (var item in list)
            {
                FlattenAndIndentGroups(item, 0, _groups);
            }
            OnPropertyChanged("Groups");
        }
        
        public Collection<GroupWrapper> Groups
        {
            get
            {
                // Built on the first read and kept after that. LoadGroups rebuilds the list from
                // the settings snapshot when it is called again.
                if (_groups == null)
                {
                    LoadGroups();
                }
                return _groups;
            }
            private set
            {
                _groups = value;
                OnPropertyChanged("Groups");
            }
        }

        private void FlattenAndIndentGroups(Group parent, int indent, Collection<GroupWrapper> output)
        {
            output.Add(new GroupWrapper
            {
                Group = parent,
                Indent = indent
            });
            foreach (var item in parent.Children.ToList())
            {
                FlattenAndIndentGroups(item, indent + 4, output);
            }
        }

        public IEnumerable<PricingType> PricingTypes
        {
            // Created on first read, and it only ever offers these two pricing types.
            get { return _pricingTypes ?? (_pricingTypes = new Collection<PricingType> { PricingType.IncludedInGroup, PricingType.PriceByProduct }); }
        }

        private void Reset()
        {
            // The guard plus the flag allow one build at a time. Setting AreWarningsVisible to
            // false empties the warning list before the new build starts.
            if (TreeIsLoading) { return; }

            TreeIsLoading = true;
            AreWarningsVisible = false;
            // The task preloads the transaction and wraps each parentless unit with the current
            // grouping, read-only flag and context. It then orders the items by Index using
            // StringIndexComparer before creating the tree collection.
            _loadingTask = Task.Factory.StartNew(() =>
            {
                Transaction.Preload();
                return TreeCollectionManager<IUnitTreeItem>.CreateWithNewCollection(Transaction.Unit.Where(o => o.Parent == null).Select(o => new UnitTreeItem(o, GroupSimilarItems, IsReadOnly, Context)).OrderBy(o => o.Data.Index, new StringIndexComparer()).ToList());
            });
            // Completion is handled in a continuation whatever the task's outcome.
            _loadingTask.ContinueWith(OnTreeLoadComplete);
        }

        private void OnTreeLoadComplete(Task<TreeCollectionManager<IUnitTreeItem>> completed)
        {
            // Result rethrows if the load faulted; the loading state is still cleared so later
            // resets run.
            try
            {
                Tree = completed.Result;
            }
            finally
            {
                TreeIsLoading = false;
                _loadingTask = null;
            }
        }

        public bool TreeIsLoading
        {
            get { return _treeIsLoading; }
            set
            {
                _treeIsLoading = value;
                OnPropertyChanged("TreeIsLoading");
            }
        }

        public ICommand RefreshCommand
        {
            // Created once on first read and always executable. Each execution calls Reset, which
            // does nothing while a build runs.
            get { return _refreshCommand ?? (_refreshCommand = new RelayCommand(RefreshCommandExecuted, RefreshCommandCanExecute)); }
        }

        private void RefreshCommandExecuted(object param)
        {
            Reset();
        }

        private bool RefreshCommandCanExecute(object param)
        {
            return true;
        }

        protected override void OnSelected()
        {
            // Only the first selection builds the tree. Later selections keep it until a refresh
            // or a setting change.
            if (_tree != null) { return; }

            Reset();
        }

        /// <summary>
        /// Blocks until an unfinished build ends. If that build faulted, Wait throws an
        /// AggregateException.
        /// </summary>
        public void Dispose()
        {
            if (_loadingTask != null && !_loadingTask.IsCompleted)
            {
                _loadingTask.Wait();
            }
        }

        /// <summary>
        /// Returns true when a warning was added. Returns null when the parameter has an unexpected
        /// type, when the message belongs to another transaction, for pricing-row regeneration, or
        /// for any other message.
        /// </summary>
        public object ReceiveMessage(Message message, object param)
        {
            //When an unit's group, qty or remove was changed, and it was registered by this transaction
            //add a message to warnings, to let user know that he has to regenerate the pricing rows
            //to actually see the changes in pricing
            if (message == PublicMessages.UnitGroupChanged)
            {
                var data = param as PublicMessages.UnitGroupChangedParams;
                if (data == null) { return null; }
                // Edits to other transactions are ignored, so each editor only warns about its own
                // units.
                if (Transaction.Id != data.TransactionId) { return null; }

                var text = LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionView.TabUnits.UnitGroupChanged", "Text", "You changed unit '{0}' group (old group: '{1}', new group: '{2}') - this will not be reflected in pricing until you regenerate pricing rows");
                Warnings.Add(text.FormatEx(data.UnitDisplay, data.OldValue, data.NewValue));
                OnPropertyChanged("AreWarningsVisible");
                return true;
            }

            if (message == PublicMessages.UnitQtyChanged)
            {
                var data = param as PublicMessages.UnitQtyChangedParams;
                if (data == null) { return null; }
                if (Transaction.Id != data.TransactionId) { return null; }

                var text = LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionView.TabUnits.UnitQtyChanged", "Text", "You changed unit '{0}' amount (old amount: '{1}', new amount: '{2}') - this will not be reflected in pricing until you regenerate pricing rows");
                Warnings.Add(text.FormatEx(data.UnitDisplay, data.OldValue, data.NewValue));
                OnPropertyChanged("AreWarningsVisible");
                return true;
            }

            if (message == PublicMessages.UnitIsRemovedChanged)
            {
                var data = param as PublicMessages.UnitIsRemovedChangedParams;
                if (data == null) { return null; }
                if (Transaction.Id != data.TransactionId) { return null; }

                var text = string.Empty;
                // NewValue true selects the removed text and false the added-back text.
                if (data.NewValue)
                {
                    text = LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionView.TabUnits.UnitIsRemovedSetToTrue", "Text", "You removed unit '{0}' from transaction - this will not be reflected in pricing until you regenerate pricing rows");
                }
                else
                {
                    text = LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionView.TabUnits.UnitIsRemovedSetToFalse", "Text", "You added unit '{0}' to transaction - this will not be reflected in pricing until you regenerate pricing rows");
                }
                // OldValue and NewValue are passed to FormatEx as well, but these default texts
                // use only the unit placeholder.
                Warnings.Add(text.FormatEx(data.UnitDisplay, data.OldValue, data.NewValue));
                OnPropertyChanged("AreWarningsVisible");
                return true;
            }

            if (message == RoomRowProvider.PricingRowsRegenerated)
            {
                var transactionNumber = param as string;
                // The regenerated message carries the transaction number as a string, so it is
                // compared with the invariant-culture text of this number; for example, 1042
                // matches "1042".
                var humNumber = Transaction.TransactionNumber.ToString(CultureInfo.InvariantCulture);

                if (transactionNumber != null && transactionNumber == humNumber)
                {
                    // Regenerated rows now include the earlier unit edits, so all of their
                    // warnings are dropped.
                    Warnings.Clear();
                }
            }

            return null;
        }

        /// <summary>
        /// Derived from whether any warning exists. Setting it to true only raises the notification
        /// again, and setting it to false empties the list.
        /// </summary>
        public bool AreWarningsVisible
        {
            get { return Warnings.Any(); }
            set
            {
                if (!value) { Warnings.Clear(); }
                OnPropertyChanged("AreWarningsVisible");
            }
        }

        public ObservableCollection<string> Warnings { get; private set; }

        public ICommand DismissWarningsCommand
        {
            // Dismissing goes through AreWarningsVisible, which clears every warning.
            get { return _dismissWarningsCommand ?? (_dismissWarningsCommand = new RelayCommand(p => { AreWarningsVisible = false; }, p => true)); }
        }
    }
}
