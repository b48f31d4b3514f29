/*
 * Wraps a ConcurrentDictionary so that additions and removals can be observed. Each successful
 * TryAdd or Remove raises CollectionChanged with the affected key-value pair, and failed calls
 * raise nothing. Keys and enumeration read the inner dictionary directly.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Common.Utils.Misc
{
    /// <summary>
    /// A thread-safe dictionary that tells its observers when an entry is added or removed.
    /// </summary>
    public class ObservableConcurrentDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged
        where TKey : notnull
    {
        private readonly ConcurrentDictionary<TKey, TValue> _dictionary = new ConcurrentDictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public ICollection<TKey> Keys => _dictionary.Keys;

        public bool TryAdd(TKey key, TValue value)
        {
            // If the key is already present, the stored value is kept and the method returns
            // false, so a duplicate raises no event.
            if (!_dictionary.TryAdd(key, value))
                return false;
            // The event is raised on whichever thread made the change, after the entry is already
            // stored.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
            return true;
        }

        public bool Remove(TKey key)
        {
            // TryRemove returns the removed value, so the Remove notification can carry the full
            // pair.
            if (!_dictionary.TryRemove(key, out var value))
                return false;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, value)));
            return true;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _dictionary.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
