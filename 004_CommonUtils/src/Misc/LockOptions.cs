using System;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Utils.Misc
{
    /// <summary>
    /// Wraps one SemaphoreSlim. GetLockIfAvailable also limits how often the lock is taken. Wait
    /// and WaitAsync block, ignore NoRepeatTime and leave LastAcquired unchanged.
    /// </summary>
    public class LockOptions
    {
        internal SemaphoreSlim Lock { get; }
        internal TimeSpan NoRepeatTime { get; }
        internal DateTime LastAcquired { get; set; }

        /// <summary>
        /// In case maxCount is not 1 we do not use our LastAcquired logic 
        /// </summary>
        /// <param name="initialCount"></param>
        /// <param name="maxCount"></param>
        /// <param name="noRepeatTime"></param>
        public LockOptions(int initialCount = 1, int maxCount = 1, TimeSpan noRepeatTime = default)
        {
            this.Lock = new SemaphoreSlim(initialCount, maxCount);
            // The default of zero means only the semaphore count decides availability.
            this.NoRepeatTime = noRepeatTime;
        }

        public void ExecuteIfAvailable(Action action)
        {
            using Lock? lockContext = GetLockIfAvailable();

            if (lockContext != null)
                action();
        }

        public TReturn? ExecuteIfAvailable<TReturn>(Func<TReturn> action)
        {
            using Lock? lockContext = GetLockIfAvailable();

            if (lockContext != null)
                return action();

            // A skipped run returns default(TReturn), for example 0 for int.
            return default(TReturn);
        }

        /// <summary>
        /// Single thread locker that disposes on lost of scope
        /// i.e.
        /// using (LogoCrawlerTaskQueue.THIS.GetLockIfAvailable())
        /// {
        ///     // everything in this scope will run only one per NoRepeatTime timespan
        /// }
        /// </summary>
        /// <returns>Perform your operation in the scope of using</returns>
        public Lock? GetLockIfAvailable()
        {
            lock (this)
            {
                // LastAcquired starts at DateTime.MinValue, so the first call passes. With
                // noRepeatTime of 5s, taking the lock at t=0 means other calls get null until
                // t=5s, even after it is released.
                if (Lock.CurrentCount > 0 && DateTime.Now - LastAcquired >= NoRepeatTime)
                {
                    LastAcquired = DateTime.Now;
                    return Wait();
                }
            }

            return null;
        }

        /// <summary>
        /// Waits on the LockOptions lock to pass
        /// </summary>
        /// <returns>Perform your operation in the scope of using</returns>
        public Lock Wait()
        {
            Lock lockObj = new Lock(this);
            lockObj.Wait();
            return lockObj;
        }

        public async Task<Lock> WaitAsync()
        {
            Lock lockContext = new Lock(this);
            await lockContext.WaitAsync();
            return lockContext;
        }
    }
}
