/*
 * Base for one node of a tree that is shown as a flat list. It holds the node's value, its parent,
 * its depth and its expanded state. Children are built lazily from a delegate on first access.
 * Each change raises property notifications, including those of derived values such as HasChildren
 * and Padding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utils;

namespace Common.UI.Helpers
{
    public abstract class TreeCollectionItemBase<T> : Observable, ITreeCollectionItem
    {
        #region Properties and variables

        private bool _isExpanded;
        private int _level;
        private readonly Func<T, IEnumerable<ITreeCollectionItem>> _getChildren;
        private IEnumerable<ITreeCollectionItem> _children;

        public TreeCollectionItemBase(T value, Func<T, IEnumerable<ITreeCollectionItem>> getChildren)
        {
            Value = value;
            _getChildren = getChildren;
        }

        /// <summary>
        /// Without a child delegate, RefreshChildren does nothing and Children stays null.
        /// </summary>
        internal TreeCollectionItemBase(T value)
        {
            Value = value;
        }

        public T Value
        {
            get;
            protected set;
        }

        public ITreeCollectionItem ParentItem
        {
            get;
            set;
        }

        public IEnumerable<ITreeCollectionItem> Children
        {
            get
            {
                // The first read builds the list. Later reads return the stored list until
                // RefreshChildren or the setter replaces it.
                if (_children == null)
                {
                    RefreshChildren();
                }
                return _children;
            }
            protected set
            {
                _children = value;
                OnPropertyChanged("Children");
                OnPropertyChanged("HasChildren");
            }
        }

        public bool HasChildren
        {
            get { return Children != null && Children.Any(); }
        }

        public virtual void RefreshChildren()
        {
            if (_getChildren == null)
            {
                return;
            }

            // The result is materialized into a List, which can be cast to IList when children are
            // added later. Each child's ParentItem is then pointed at this node.
            Children = _getChildren(Value).ToList();
            foreach (var treeCollectionItem in _children)
            {
                treeCollectionItem.ParentItem = this;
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

        public int Level
        {
            get { return _level; }
            set
            {
                _level = value;
                OnPropertyChanged("Level");
                OnPropertyChanged("Padding");
            }
        }

        public int Padding
        {
            // Indent in pixels per depth level, so Level 2 gives 40.
            get { return Level * 20; }
        }

        #endregion
    }
}
