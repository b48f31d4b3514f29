/*
 * Runs an initialize action on an object at construction and an onDispose action on it in Dispose,
 * so a using block brackets setup and teardown. Dispose has no guard, so each call runs onDispose
 * again.
 */
using System;

namespace Common.Utils.Misc
{
    public class UsingWrapper<TObj> : IDisposable
    {
        private TObj _object;
        private Action<TObj> _onDispose;

        public UsingWrapper(TObj obj, Action<TObj> initialize, Action<TObj> onDispose)
        {
            _object = obj;
            _onDispose = onDispose;
            initialize(_object);
        }

        public void Dispose()
        {
            _onDispose(_object);
        }
    }
}
