/*
 * Tracks nested progress: each node has a Current count out of Max, plus unfinished child nodes
 * that each add WorthOfAmount units scaled by their own fraction. Child ProgressChanged events
 * bubble to the parent through SubProgress_ProgressChanged, which, once a child is finished, folds
 * its worth into the parent's Current and drops it from SubProgresses. SubProgresses is locked on
 * for every read and change, while Current and the event are not synchronized. The loop helpers
 * are iterators, so progress advances only as the caller enumerates.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Common.Utils.Misc
{
    public class ProgressData
    {
        public event Action<ProgressData>? ProgressChanged;

        /// <summary>
        /// Units of the parent's Max this node is worth as a child; 0 for a root created with the
        /// default.
        /// </summary>
        public int WorthOfAmount { get; }
        public int Current { get; private set; }

        public ObservableCollection<ProgressData> SubProgresses { get; }
        private int _max;
        public int Max
        {
            get
            {
                return _max;
            }
            set
            {
                // Clamped to at least 1 so Progress never divides by zero; e.g. an empty
                // collection in LoopCollection gives Max 1.
                _max = Math.Max(1, value);
                ProgressChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Fraction done, from 0 to 1: Current plus each child's WorthOfAmount times its own
        /// fraction, divided by Max. Example: Max 10, Current 3 and one child worth 4 at half done
        /// give (3 + 2) / 10 = 0.5. A total above Max throws.
        /// </summary>
        public double Progress
        {
            get
            {
                double progress = Current;
                lock (SubProgresses)
                {
                    foreach (ProgressData subProgress in SubProgresses)
                    {
                        progress += subProgress.WorthOfAmount * subProgress.Progress;
                    }
                }

                if (progress > Max)
                    throw new Exception("Invalid progrees");

                return progress / Max;
            }
        }

        /// <summary>
        /// AddProgress can push Current past Max; that still counts as finished.
        /// </summary>
        public bool IsFinished => Current >= Max;
        private string? _statusText;
        public string? StatusText
        {
            get
            {
                return _statusText;
            }
            set
            {
                _statusText = value;
                ProgressChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Depth-first: returns the non-empty text found deepest in the first child chain that has
        /// one, falling back to this node's own text.
        /// </summary>
        public string? InnermostStatusText
        {
            get
            {
                lock (SubProgresses)
                {
                    if (SubProgresses.Any(x => !string.IsNullOrEmpty(x.InnermostStatusText)))
                        return SubProgresses.First(x => !string.IsNullOrEmpty(x.InnermostStatusText)).InnermostStatusText;
                }

                return _statusText;
            }
        }

        public ProgressData(int max, int worthOfAmount = 0, string? statusText = null)
        {
            SubProgresses = new ObservableCollection<ProgressData>();
            // Set before any handler can subscribe, so the event raised here reaches no one.
            Max = max;
            WorthOfAmount = worthOfAmount;
            _statusText = statusText;
        }

        /// <summary>
        /// A non-null statusText is stored in the field directly, so one event covers both the
        /// count and the text change.
        /// </summary>
        public void AddProgress(int amount = 1, string? statusText = null)
        {
            Current += amount;
            if (statusText != null)
                _statusText = statusText;

            ProgressChanged?.Invoke(this);
        }

        /// <summary>
        /// Drops unfinished children without adding their worth, since Current = Max already covers
        /// everything; their handlers stay attached, but SubProgress_ProgressChanged ignores them
        /// once they are removed.
        /// </summary>
        public void Finish()
        {
            Current = Max;
            lock (SubProgresses)
            {
                SubProgresses.Clear();
            }
            ProgressChanged?.Invoke(this);
        }

        /// <summary>
        /// Worth must be at least 1 so the child moves the parent; max defaults to 1, so a single
        /// AddProgress or Finish completes the child.
        /// </summary>
        public ProgressData StartSubProgress(int subProgressWorthOfAmount, int max = 1, string? statusText = null)
        {
            if (subProgressWorthOfAmount <= 0)
                throw new ArgumentException("subProgressWorthOfAmount less than 1");

            ProgressData subProgress = new ProgressData(max, subProgressWorthOfAmount, statusText);
            subProgress.ProgressChanged += SubProgress_ProgressChanged;

            lock (SubProgresses)
            {
                SubProgresses.Add(subProgress);
            }

            return subProgress;
        }

        public IEnumerable<TItem> LoopCollection<TItem>(IEnumerable<TItem> collection, Func<TItem, string>? setStatusText = null, int countPerItem = 1)
        {
            // The collection is enumerated twice, once by Count and once by the loop, so it must
            // yield the same items both times.
            int count = collection.Count();
            Max = count * countPerItem;
            int i = 0;
            foreach (TItem item in collection)
            {
                if (setStatusText != null)
                    StatusText = setStatusText(item);

                yield return item;
                // Sets Current to i * countPerItem instead of adding a fixed step, so progress
                // added while handling the item is absorbed; e.g. countPerItem 2 after the third
                // item gives Current 6. This runs only when the caller asks for the next item, so
                // stopping early skips it and Finish.
                AddProgress((++i * countPerItem) - Current);
            }

            Finish();
        }

        public IEnumerable<TItem> LoopCollectionWithNewSubProgress<TItem>(IEnumerable<TItem> collection, int subProgressWorthOfAmount, Func<TItem, string>? setStatusText = null)
        {
            if (subProgressWorthOfAmount <= 0)
                throw new ArgumentException("subProgressWorthOfAmount less than 1");

            int count = collection.Count();
            // One child covers the whole loop, worth subProgressWorthOfAmount units of this node,
            // with one unit per item.
            ProgressData subProgress = StartSubProgress(subProgressWorthOfAmount, count);

            foreach (TItem item in collection)
            {
                if (setStatusText != null)
                    subProgress.StatusText = setStatusText(item);

                yield return item;
                subProgress.AddProgress();
            }

            subProgress?.Finish();
        }

        public IEnumerable<(TItem, ProgressData)> LoopCollectionWithNewSubProgresses<TItem>(IEnumerable<TItem> collection, int subProgressWorthOfAmount, int max, Func<TItem, string>? setStatusText = null)
        {
            if (subProgressWorthOfAmount <= 0)
                throw new ArgumentException("subProgressWorthOfAmount less than 1");

            int count = collection.Count();
            ProgressData subProgress = StartSubProgress(subProgressWorthOfAmount, count);

            foreach (TItem item in collection)
            {
                // Each item gets its own grandchild worth 1 unit of subProgress and with max units
                // of its own, which the caller advances while handling the item.
                ProgressData subSubProgress = subProgress.StartSubProgress(1, max);

                if (setStatusText != null)
                    subProgress.StatusText = setStatusText(item);

                yield return (item, subSubProgress);
                // Finishing the grandchild adds 1 to subProgress.Current through
                // SubProgress_ProgressChanged; e.g. with 4 items and worth 20, each finished item
                // moves this node by 5 units.
                subSubProgress.Finish();
            }

            // If subProgress already finished through its last grandchild, the repeated event
            // finds it gone from SubProgresses, so its worth is not added twice.
            subProgress?.Finish();
        }

        /// <summary>
        /// The Contains check keeps a child from being counted twice, since a finished child can
        /// raise further events.
        /// </summary>
        private void SubProgress_ProgressChanged(ProgressData subProgress)
        {
            if (subProgress.IsFinished)
            {
                lock (SubProgresses)
                {
                    if (SubProgresses.Contains(subProgress))
                    {
                        Current += subProgress.WorthOfAmount;
                        SubProgresses.Remove(subProgress);
                    }
                }
            }

            ProgressChanged?.Invoke(this);
        }
    }
}
