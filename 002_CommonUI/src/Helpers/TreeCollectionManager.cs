/*
 * Shows a tree as one flat IList, listing each visible node right after its parent and its earlier
 * siblings' visible descendants. Expanding a node inserts its children at computed positions, and
 * collapsing removes its descendants recursively. The manager subscribes to PropertyChanged of
 * every item it knows, so setting IsExpanded on an item expands or collapses it.
 * _currentlyHandling stops the manager's own IsExpanded writes from re-entering that handler.
 * _knownItems tracks the subscriptions so they can be removed when items leave the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Common.UI.Collections;
using Common.UI.MVVM;
using Tomers.WPF.Localization;

namespace Common.UI.Helpers
{
    /// <summary>
    /// Non-generic form for plain ITreeCollectionItem lists. It can only be created through its
    /// factory methods.
    /// </summary>
    public class TreeCollectionManager : TreeCollectionManager<ITreeCollectionItem>
    {
        public static TreeCollectionManager CreateWithExistingCollection(IEnumerable<ITreeCollectionItem> items)
        {
            return new TreeCollectionManager(items);
        }
        public static TreeCollectionManager CreateWithNewCollection(IEnumerable<ITreeCollectionItem> items)
        {
            // Copies the items into an ObservableCollection, so views bound to Collection see the
            // later inserts and removals.
            return new TreeCollectionManager(new ObservableCollection<ITreeCollectionItem>(items));
        }

        public static TreeCollectionManager CreateWithNewCollectionEx(IEnumerable<ITreeCollectionItem> items)
        {
            return new TreeCollectionManager(new ObservableCollectionEx<ITreeCollectionItem>(items));
        }

        TreeCollectionManager(IEnumerable<ITreeCollectionItem> items) : base(items)
        {
            
        }
    }

    [Serializable]
    public class TreeCollectionManager<T> where T : class, ITreeCollectionItem
    {
        #region Properties

        public IEnumerable<T> Collection { get; private set; }
        /// <summary>
        /// The constructor checks that Collection is an IList, so this cast does not return null.
        /// </summary>
        private IList _CollectionAsList { get { return Collection as IList; } }

        public int Count { get { return _CollectionAsList.Count; } }

        #endregion

        #region Factory methods

        public static TreeCollectionManager<T> CreateWithExistingCollection(IEnumerable<T> items)
        {
            return new TreeCollectionManager<T>(items);
        }
        public static TreeCollectionManager<T> CreateWithNewCollection(IEnumerable<T> items)
        {
            return new TreeCollectionManager<T>(new ObservableCollection<T>(items));
        }

        public static TreeCollectionManager<T> CreateWithNewCollectionEx(IEnumerable<T> items)
        {
            return new TreeCollectionManager<T>(new ObservableCollectionEx<T>(items));
        }

        #endregion
        #region Constructor

        private readonly HashSet<ITreeCollectionItem> _knownItems = new HashSet<ITreeCollectionItem>(); //pro ocistu listeneru 

        /// <summary>
        /// Creates new TreeCollectionManager. The only existing constructor.
        /// </summary>
        /// <param name="items">Input collection</param>
        /// <exception cref="ArgumentException">Thrown when the supplied collection does not implement IList interface</exception>
        protected TreeCollectionManager(IEnumerable<T> items)
        {
            // Inserts and removals go through IList, so a plain enumerable is rejected with
            // ArgumentException.
            if (!(items is IList))
                throw new System.ArgumentException("Collection does not implement IList interface", nameof(items));

            Collection = items;

            foreach (var treeCollectionItem in Collection)
            {
                treeCollectionItem.Level = 0;
                HandleNewItem(treeCollectionItem);
            }

            // Iterates over a copy because Expand inserts into Collection during the loop.
            foreach (var rootItem in Collection.ToList())
            {
                if (rootItem.IsExpanded)
                {
                    Expand(rootItem);
                }
            }
        }

        #endregion

        #region Events

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = (T) sender;
            // Ignores the change when it comes from the item currently being expanded or collapsed
            // by this manager.
            if (e.PropertyName == "IsExpanded" && _currentlyHandling != item)
            {
                if (item.IsExpanded)
                {
                    Expand(item);
                }
                else
                {
                    Collapse(item, true);
                }
            }
        }

        #endregion

        #region Roots

        public IEnumerable<T> GetRoots()
        {
            // Returns a copy, so callers may change Collection while iterating over it.
            return Collection.Where(o => o.Level == 0).ToList();
        }
        ///// <summary>
        ///// Adds new root item
        ///// </summary>
        ///// <param name="root">root</param>
        public void AddRoot(ITreeCollectionItem root)
        {
            root.Level = 0;
            HandleNewItem(root);
            // Subscribes even when the root is already present, but does not add it a second time.
            if (!_CollectionAsList.Contains(root))
                _CollectionAsList.Add(root);
        }

        public void RemoveRoot(T root)
        {
            if (Collection.Contains(root))
            {
                // Collapses first, so descendants are removed and unsubscribed before the root
                // itself goes.
                Collapse(root, true);
                _CollectionAsList.Remove(root);
                UnhandleNewItem(root);
            }
        }

        public void Clear()
        {
            // GetRoots returns a copy, so removing roots inside the loop is possible.
            foreach (var root in GetRoots())
            {
                RemoveRoot(root);
            }
            
        }

        #endregion

        #region Child handling

        public void AddItem(ITreeCollectionItem parent, ITreeCollectionItem newChild)
        {
            HandleNewItem(newChild);
            // The child is placed one level below its parent.
            newChild.Level = parent.Level + 1;

            ((IList)parent.Children).Add(newChild);

            // The child is added to parent.Children first, because GetIndex finds its position
            // within that list.
            var index = GetIndex(parent, newChild);

            _CollectionAsList.Insert(index, newChild);
        }


        /// <summary>
        /// Finds where a child belongs in the flat list. It walks backwards over the parent's
        /// children that are already listed and picks the nearest one ordered before newChild. For
        /// example, with parent P at index 2, children [A,B,C], a collapsed A at 3 and newChild B,
        /// A is chosen and B goes to index 4. If A were expanded, B would go after A's last visible
        /// descendant. If no earlier sibling is listed, the child goes right after the parent.
        /// </summary>
        private int GetIndex(ITreeCollectionItem parent, ITreeCollectionItem newChild)
        {
            var treeCollectionItemsAsList = Collection.ToList<ITreeCollectionItem>();
            var children = parent.Children.ToList();
            var visibleChildren = children.Where(o => treeCollectionItemsAsList.Contains(o)).ToList();

            var i = children.IndexOf(newChild);

            ITreeCollectionItem itemBefore = null;
            for (int j = visibleChildren.Count - 1; j >= 0; j--)
            {
                var visibleChild = visibleChildren[j];
                var k = children.IndexOf(visibleChild);
                if (i > k)
                {
                    if (visibleChild.IsExpanded)
                    {
                        itemBefore = GetLastItem(visibleChild, newChild);
                        break;
                    }
                    itemBefore = visibleChild;
                    break;
                }
            }

            if (itemBefore == null)
            {
                itemBefore = parent;
            }

            // If itemBefore is not in the list, IndexOf gives -1 and the result is 0.
            return treeCollectionItemsAsList.IndexOf(itemBefore) + 1;
        }

        private ITreeCollectionItem GetLastItem(ITreeCollectionItem parent, ITreeCollectionItem newChild)
        {
            var treeCollectionItemsAsList = Collection.ToList<ITreeCollectionItem>();
            // Called only for expanded items; when none of their children are in the list (or
            // Children is null), the item itself is the last one shown.
            var lastChild = parent.Children?.ToList().Where(o => treeCollectionItemsAsList.Contains(o)).LastOrDefault();
            if (lastChild == null)
                return parent;
            if (lastChild.IsExpanded)
            {
                return GetLastItem(lastChild, newChild);
            }

            return lastChild;

        }

        #endregion

        #region CRUD

        private ITreeCollectionItem _currentlyHandling;

        /// <summary>
        /// Expands given item adding it children into the collection
        /// </summary>
        /// <param name="item"></param>
        public void Expand(ITreeCollectionItem item)
        {
            // Set before IsExpanded changes below, so the resulting notification is ignored by
            // Item_PropertyChanged.
            _currentlyHandling = item;
            
            var index = _CollectionAsList.IndexOf(item);
            if (index < 0)
                return;

            // Items not in the list were returned from above and are not marked expanded.
            item.IsExpanded = true;

            if (item.Children != null)
            {
                foreach (var subItem in item.Children)
                {
                    if (!_CollectionAsList.Contains(subItem))
                    {
                        // Children are inserted one at a time in order, so each one lands after
                        // the sibling inserted just before it.
                        var i = GetIndex(item, subItem);
                        _CollectionAsList.Insert(i, subItem);
                    }
                    
                    // Only items not yet known get a subscription and a level, so Level is not
                    // reset for items already tracked.
                    if (!_knownItems.Contains(subItem))
                    {
                        HandleNewItem(subItem);
                        subItem.Level = item.Level + 1;
                    }
                }
            }

            _currentlyHandling = null;
        }

        /// <summary>
        /// Expands given item and its children
        /// </summary>
        /// <param name="item"></param>
        public void ExpandAll(ITreeCollectionItem item)
        {
            // Expands before recursing, so each child's own children go in under it. Items with
            // null Children stop the recursion.
            Expand(item);

            if (item.Children == null)
                return;

            foreach (var child in item.Children)
            {
                ExpandAll(child);
            }
        }

        /// <summary>
        /// Collapses given item and removes its children from the collection. If alwaysCollapse is false, then the collapsing is done only when the item's property IsExpanded is true.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="alwaysCollapse">If set to false, collapse is done only when item.IsExpanded == true.</param>
        public void Collapse(ITreeCollectionItem item, bool alwaysCollapse)
        {
            if (alwaysCollapse || item.IsExpanded)
            {
                _currentlyHandling = item;

                // Set before any removal, while _currentlyHandling still names this item, so the
                // notification is ignored.
                item.IsExpanded = false;

                if (item.Children != null)
                {
                    foreach (var subItem in item.Children)
                    {
                        _CollectionAsList.Remove(subItem);
                        // Passes false so that only expanded children recurse and remove their own
                        // descendants.
                        Collapse(subItem, false);
                        // Unsubscribing means a later Expand sees the child as new, subscribes
                        // again and recomputes its Level.
                        UnhandleNewItem(subItem);
                    }
                }

                _currentlyHandling = null;
            }
        }

        #endregion

        public void HandleNewItem(ITreeCollectionItem item)
        {
            if (_knownItems.Contains(item))
            {
                return;
            }
            item.PropertyChanged += Item_PropertyChanged;
            _knownItems.Add(item);
        }

        private void UnhandleNewItem(ITreeCollectionItem item)
        {
            if (!_knownItems.Contains(item))
            {
                return;
            }
            item.PropertyChanged -= Item_PropertyChanged;
            _knownItems.Remove(item);
        }

        #region Expand/collapse all/level
        /// <summary>
        /// Expands all items.
        /// </summary>
        public void ExpandAll()
        {
            // A null level means no depth limit in ExpandToLevel.
            ExpandToLevel(Collection.Where(o => o.Level == 0).ToList(), null);
        }

        /// <summary>
        /// Expands all children up to the item given the item's level
        /// </summary>
        /// <param name="level"></param>
        public void ExpandToLevel(int level)
        {
            ExpandToLevel(Collection.Where(o => o.Level == 0).ToList(), level);
        }

        /// <summary>
        /// Expands items to the given level
        /// </summary>
        /// <param name="items">Items, which should be expanded</param>
        /// <param name="level">Expand to level. If set to null, it expands all the items</param>
        public void ExpandToLevel(IEnumerable<ITreeCollectionItem> items, int? level)
        {
            if (items == null)
                return;

            foreach (var item in items)
            {
                if (item.HasChildren)
                {
                    // Items shallower than level are expanded, and the rest are collapsed. With
                    // level 1, roots at Level 0 open, while expanded Level 1 items close. Reading
                    // HasChildren may trigger lazy loading of children.
                    if (level == null || item.Level < level)
                    {
                        if (!item.IsExpanded)
                        {
                            Expand(item);
                        }
                        ExpandToLevel(item.Children, level);
                    }
                    else
                    {
                        if (item.IsExpanded)
                        {
                            Collapse(item, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collapses all items in the collection.
        /// </summary>
        public void CollapseAll()
        {
            // Collapsing each root removes every descendant from the flat list, leaving only the
            // roots.
            Collection.Where(o => o.Level == 0).ToList().ForEach(o => Collapse(o, true));
        }
        #endregion

        #region Drag & Drop

        public ReadOnlyCollection<ITreeCollectionItem> GetKnownItems()
        {
            // Returns a snapshot, so later subscription changes do not alter it.
            return new ReadOnlyCollection<ITreeCollectionItem>(_knownItems.ToList());
        }

        #endregion

        #region Commands

        private RelayCommand _expandAllCommand;
        public RelayCommand ExpandAllCommand
        {
            get
            {
                // Created on first access and reused afterwards. The label is looked up through
                // LanguageDictionary with an English fallback, and an image resource path is
                // attached.
                return _expandAllCommand ?? (_expandAllCommand = new RelayCommand(param => ExpandAllCommandExecuted(param), param => ExpandAllCommandCanExecute(param), LanguageDictionary.Current.Translate<string>("Loc.Common.TreeCollectionManager.ExpandAllCommand", "Text", "Expand all"), @"/Common.UI;component/Images/expand_all_16.png"));
            }
        }

        private void ExpandAllCommandExecuted(object param)
        {
            // Shows the wait cursor until the expansion finishes, and the using block restores the
            // cursor afterwards.
            using (new OverrideCursor(Cursors.Wait))
            {
                ExpandAll();
            }
        }

        private bool ExpandAllCommandCanExecute(object param)
        {
            return true;
        }

        private RelayCommand _collapseAllCommand;

        public RelayCommand CollapseAllCommand
        {
            get
            {
                return _collapseAllCommand ?? (_collapseAllCommand = new RelayCommand(param => CollapseAllCommandExecuted(param), param => CollapseAllCommandCanExecute(param), LanguageDictionary.Current.Translate<string>("Loc.Common.TreeCollectionManager.CollapseAllCommand", "Text", "Collapse all"), @"/Common.UI;component/Images/collapse_all_16.png"));
            }
        }

        private void CollapseAllCommandExecuted(object param)
        {
            using (new OverrideCursor(Cursors.Wait))
            {
                CollapseAll();
            }
        }

        private bool CollapseAllCommandCanExecute(object param)
        {
            return true;
        }

        #endregion
    }
}
