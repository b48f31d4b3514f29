/*
 * Wraps a value as a tree node whose children come from the getChildren function given to the
 * constructor, which must not be null. Children are built on first read; each child wraps one
 * result with the same function and gets this node as its ParentItem. Level feeds Padding at 20
 * per level, and setting Level notifies both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utils;

namespace Common.UI.Helpers
{
    public sealed class GenericTreeCollectionItem<T> : Observable, ITreeCollectionItem
    {
        private readonly Func<T, IEnumerable<T>> _getChildren;

        public GenericTreeCollectionItem(T value, Func<T, IEnumerable<T>> getChildren)
        {
            if (getChildren == null)
            {
                throw new ArgumentNullException("getChildren", "getChildren is null.");
            }

            Value = value;
            _getChildren = getChildren;
        }

        private T _value;
        public T Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged("Value"); }
        }

        public ITreeCollectionItem ParentItem { get; set; }

        /// <summary>
        /// Null until Children or HasChildren is first read. RefreshChildren replaces the whole
        /// list with fresh nodes, which loses their expansion state, and it raises no change
        /// notification.
        /// </summary>
        private List<GenericTreeCollectionItem<T>> _children;
        public IEnumerable<ITreeCollectionItem> Children
        {
            get
            {
                if (_children == null)
                {
                    RefreshChildren();
                }
                return _children;
            }
        }

        public bool HasChildren
        {
            get { return Children.Count() > 0; }
        }

        public void RefreshChildren()
        {
            var list = _getChildren(Value).ToList();
            // New children keep Level 0, because nothing here derives it from this node's level.
            _children = list.Select(o => new GenericTreeCollectionItem<T>(o, _getChildren)).ToList();

            foreach (var o in _children)
            {
                o.ParentItem = this;
            }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        private int _level;
        public int Level
        {
            get { return _level; }
            set { _level = value; OnPropertyChanged("Level"); OnPropertyChanged("Padding"); }
        }

        /// <summary>
        /// For example, Level 3 gives a Padding of 60.
        /// </summary>
        public int Padding
        {
            get { return Level * 20; }
        }
    }
}
