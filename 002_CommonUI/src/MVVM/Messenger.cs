using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.UI.MVVM
{
    /// <summary>
    /// A message token; messages are told apart by reference, the name only describes them.
    /// </summary>
    public sealed class Message
    {
        public Message(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Delivers messages to the listeners registered for them. Listeners are held weakly, so registering
    /// does not keep a view or view model alive; collected listeners are dropped.
    /// </summary>
    public static class Messenger
    {
        private static readonly Dictionary<Message, List<WeakReference<IListener>>> _listeners = new Dictionary<Message, List<WeakReference<IListener>>>();

        /// <summary>
        /// Registers <paramref name="listener"/> for <paramref name="message"/>; registering twice has no further effect.
        /// </summary>
        public static void Register(IListener listener, Message message)
        {
            if (listener == null)
                throw new ArgumentNullException(nameof(listener));
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            lock (_listeners)
            {
                if (!_listeners.TryGetValue(message, out var list))
                    _listeners[message] = list = new List<WeakReference<IListener>>();

                list.RemoveAll(r => !r.TryGetTarget(out _));
                if (!list.Any(r => r.TryGetTarget(out var l) && ReferenceEquals(l, listener)))
                    list.Add(new WeakReference<IListener>(listener));
            }
        }

        /// <summary>
        /// Calls ReceiveMessage of every listener registered for <paramref name="message"/>, in registration order,
        /// on the calling thread.
        /// </summary>
        public static void Send(Message message, object param = null)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            List<IListener> receivers = new List<IListener>();
            lock (_listeners)
            {
                if (!_listeners.TryGetValue(message, out var list))
                    return;
                list.RemoveAll(r => !r.TryGetTarget(out _));
                foreach (var reference in list)
                {
                    if (reference.TryGetTarget(out var listener))
                        receivers.Add(listener);
                }
            }

            // Called outside the lock, so a listener may register or send in turn.
            foreach (var listener in receivers)
                listener.ReceiveMessage(message, param);
        }
    }
}
