/*
 * Adds and removes collection-changed handlers; adding also takes a target object.
 */
using System.Collections.Specialized;

namespace ZALRIRO.Common.Utils
{
    public interface IObservableCollectionEx
    {
        void AddCollectionChangedEvent(NotifyCollectionChangedEventHandler eventHandler, object target);
        void RemoveCollectionChangedEvent(NotifyCollectionChangedEventHandler eventHandler);
    }
}
