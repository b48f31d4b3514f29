/*
 * Keeps weak references to objects grouped by runtime type, so tracked objects can still be
 * collected, and offers a forced full garbage collection. The dictionary and its lists have no
 * locking and only grow.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Utils.Misc
{
    public static class RefCounter
    {
        private static Dictionary<Type, List<WeakReference>> _refs = new Dictionary<Type, List<WeakReference>>();

        /// <summary>
        /// Entries for collected objects stay in the list; only their IsAlive turns false.
        /// </summary>
        public static void CountMeToo(object obj, bool printEvenIfSomethingWasColleced)
        {
            Type type = obj.GetType();
            if (!_refs.ContainsKey(type))
                _refs.Add(type, new List<WeakReference>());

            _refs[type].Add(new WeakReference(obj));

            int count = _refs[type].ToList().Count(o => o.IsAlive);

            int totalCount = _refs[type].Count;
        }

        public static void SuperGC()
        {
            // Collects generations 0, 1 and 2 in forced mode, then waits for the finalizers queued
            // by those collections to run.
            GC.Collect(0, GCCollectionMode.Forced);
            GC.Collect(1, GCCollectionMode.Forced);
            GC.Collect(2, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
            GC.WaitForFullGCComplete();
        }
    }
}
