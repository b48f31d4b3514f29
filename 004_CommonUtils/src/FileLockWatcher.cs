/*
 * Reports when a locked file is released. Each added file gets its own polling task that invokes
 * the callback once the lock is gone. Dispose or finalization stops all pending tasks through the
 * shared _active flag.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Utils
{
    public class FileLockWatcher : IDisposable
    {
        private const int FileOpenDelay = 1000;
        private Action<string> _fileReleased;
        private bool _active = true;
        public FileLockWatcher(Action<string> fileReleased)
        {
            _fileReleased = fileReleased;
        }

        ~FileLockWatcher()
        {
            _active = false;
        }

        public void AddFile(string file)
        {
            // Polls once per second. It first waits until the file cannot be opened exclusively,
            // then until it can be again, so a file never locked after being added never fires the
            // callback. The callback runs on a thread-pool thread.
            Task.Run(() => {
                while (CanOpen(file) && _active)
                {
                    Thread.Sleep(FileOpenDelay);
                }
                while (!CanOpen(file) && _active)
                {
                    Thread.Sleep(FileOpenDelay);
                }

                if (_active)
                    _fileReleased(file);
            });
        }

        private static bool CanOpen(string file)
        {
            FileStream stream = null;
            try
            {
                stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                return false;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            return true;
        }

        public void Dispose()
        {
            _active = false;
        }
    }
}
