using System;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Utils.Misc
{
    /// <summary>
    /// A class that when created acquires a lock and when disposed releases it
    /// </summary>
    public class Lock : IDisposable
    {
        private readonly LockOptions _lockOptions;
        private SemaphoreSlim? _lockObj;

        /// <summary>
        /// Created without acquiring anything. LockOptions calls Wait or WaitAsync before handing
        /// it out.
        /// </summary>
        internal Lock(LockOptions lockOptions)
        {
            _lockOptions = lockOptions;
            _lockObj = lockOptions.Lock;
        }

        internal void Wait()
        {
            _lockObj!.Wait();
        }

        internal async Task WaitAsync()
        {
            await _lockObj!.WaitAsync();
        }

        /// <summary>
        /// Releases at most once, because the field is cleared and later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            _lockObj?.Release();
            _lockObj = null;
        }
    }
}
