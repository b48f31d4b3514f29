/*
 * Observable collection that can mute collection-changed events during bulk edits and raise one
 * combined event afterwards, and that runs each handler on its target's dispatcher thread when
 * needed. Bulk methods take _locker, clear _notify, edit through the ordinary Add, Remove or
 * Clear, restore _notify and, except ClearSilent, notify once. A second handler set, each with a
 * weakly held target, runs after the ordinary handlers.
 */
using ZALRIRO.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

namespace Common.UI.Collections
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>, IRangeCollection, IObservableCollectionEx
    {
        /// <summary>
        /// While false, OnCollectionChanged returns at once; only collection-changed events are
        /// muted, and the base still raises its Count and indexer property changes.
        /// </summary>
        private bool _notify = true;
        /// <summary>
        /// Monitor locks are reentrant, so Add inside a bulk method taking this lock again in
        /// InsertItem on the same thread does not deadlock.
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// Keyed by delegate, so adding an equal delegate twice makes Dictionary.Add throw; only
        /// the target is held weakly, not the delegate.
        /// </summary>
        private readonly Dictionary<NotifyCollectionChangedEventHandler, WeakReference<object>> _collectionChangedEvents =
            new Dictionary<NotifyCollectionChangedEventHandler, WeakReference<object>>();

        public ObservableCollectionEx()
            : base()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public ObservableCollectionEx(List<T> list)
            : base(list)
        {
        }

        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void InsertItem(int index, T item)
        {
            lock (_locker)
            {
                base.InsertItem(index, item);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_notify)
            {
                return;
            }

            using (BlockReentrancy())
            {
                NotifyCollectionChangedEventHandler eventHandler = CollectionChanged;
                if (eventHandler != null)
                {
                    foreach (NotifyCollectionChangedEventHandler handler in eventHandler.GetInvocationList().ToList())
                    {
                        InvokeDelegate(e, handler, handler.Target);
                    }

                    // These run only while at least one ordinary handler is subscribed; a
                    // collected target comes back null, and the handler then runs on the current
                    // thread.
                    foreach (NotifyCollectionChangedEventHandler evt in _collectionChangedEvents.Keys)
                    {
                        _collectionChangedEvents[evt].TryGetTarget(out var target);
                        InvokeDelegate(e, evt, target);
                    }
                }
            }
        }

        private void InvokeDelegate(NotifyCollectionChangedEventArgs e, NotifyCollectionChangedEventHandler handler, object target)
        {
            // Marshals only for a DispatcherObject target owned by another thread; constructed
            // WeakEventManager<,> targets and the null targets of static handlers run directly.
            if (target is DispatcherObject dispObject && !dispObject.CheckAccess())
            {
                if (!target.GetType().IsGenericType || target.GetType().GetGenericTypeDefinition() != typeof(System.Windows.WeakEventManager<,>))
                {
                    dispObject.Dispatcher.Invoke(DispatcherPriority.DataBind, handler, this, e);
                }
                else
                {
                    handler.Invoke(this, e);
                }
            }
            else
            {
                handler.Invoke(this, e);
            }
        }

        public void ClearSilent()
        {
            lock (_locker)
            {
                _notify = false;
                Clear();
                _notify = true;
            }
        }

        /// <summary>
        /// Replaces the contents and raises one Reset event; an empty sequence just clears, and
        /// duplicates in the input are all added.
        /// </summary>
        public void SyncCollection(IEnumerable<T> collection)
        {
            lock (_locker)
            {
                _notify = false;

                Clear();

                foreach (var item in collection)
                {
                    Add(item);
                }

                _notify = true;

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public void AddRange(IEnumerable items)
        {
            lock (_locker)
            {
                _notify = false;
                var added = PrivateAddRange(items);
                _notify = true;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added));
            }
        }

        /// <summary>
        /// Removal runs first, so an item in both lists is removed and re-added at the end: {1,2}
        /// with removed {2} and added {2,3} ends as {1,3,2} and reports one Replace event.
        /// </summary>
        public void AddRemoveRange(IEnumerable removedItems, IEnumerable addedItems)
        {
            lock (_locker)
            {
                _notify = false;
                var removed = PrivateRemoveRange(removedItems);
                var added = PrivateAddRange(addedItems);
                _notify = true;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, added, removed));
            }
        }

        public void RemoveRange(IEnumerable items)
        {
            lock (_locker)
            {
                _notify = false;
                var removed = PrivateRemoveRange(items);
                _notify = true;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));
            }
        }

        public void AddCollectionChangedEvent(NotifyCollectionChangedEventHandler eventHandler, object target)
        {
            _collectionChangedEvents.Add(eventHandler, new WeakReference<object>(target));
        }

        public void RemoveCollectionChangedEvent(NotifyCollectionChangedEventHandler eventHandler)
        {
            _collectionChangedEvents.Remove(eventHandler);
        }

        private List<T> PrivateAddRange(IEnumerable items)
        {
            // OfType drops items not of type T, and Except drops items already present and repeats
            // within the input: {1,2} plus {2,3,3} adds only [3].
            var added = items.OfType<T>().Except(this).ToList();

            foreach (T item in added)
            {
                Add(item);
            }

            return added;
        }

        private List<T> PrivateRemoveRange(IEnumerable items)
        {
            // Reports every requested item of type T, even ones that were absent, and Remove takes
            // out only the first equal occurrence of each.
            List<T> removed = items.OfType<T>().ToList();

            foreach (T item in removed)
            {
                Remove(item);
            }

            return removed;
        }
    }
}
