/*
 * Observable list plus a key-to-item dictionary built with a key selector. RefreshDictionary
 * rebuilds the dictionary and the collection-changed handler calls it, while the key indexer and
 * ContainsKey read only the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.UI.Collections
{
    public class IndexedList<TKey, TItem> : ObservableCollectionEx<TItem> where TKey : IEquatable<TKey>
    {
        private readonly Func<TItem, TKey> _getKey;
        private Dictionary<TKey, TItem> _dictionary;

        public TItem this[TKey key]
        {
            get
            {
                return _dictionary[key];
            }
            set
            {
                // The dictionary entry uses the passed key, yet the item removed is the one
                // matching the value's own key: list["a"] = x with x keyed "b" replaces the "b"
                // item, and x is appended at the end.
                TKey valueKey = _getKey(value);
                _dictionary[key] = value;

                TItem item = this.FirstOrDefault(x => _getKey(x).Equals(valueKey));

                if (item != null)
                {
                    base.Remove(item);
                }

                base.Add(value);
            }
        }

        private void IndexedList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RefreshDictionary();
        }

        /// <summary>
        /// Skips null and empty-string keys, and for a repeated key the first item in list order
        /// wins.
        /// </summary>
        private void RefreshDictionary()
        {
            _dictionary = new Dictionary<TKey, TItem>();

            foreach (TItem item in this)
            {
                TKey itemKey = _getKey(item);

                if (itemKey != null)
                {
                    if (!(itemKey is string stringItem) || !string.IsNullOrEmpty(stringItem))
                    {
                        if (!_dictionary.ContainsKey(itemKey))
                        {
                            _dictionary.Add(itemKey, item);
                        }
                    }
                }
            }
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }
    }
}
