using System;
using System.IO;

using ZALRIRO.Common.Utils;

namespace NormeRa.PelviVan.NormeRaService
{
    /// <summary>
    /// Simple class which wraps and monitors a stream for updating service proxy upload progress.
    /// </summary>
    class StreamWithProgress : Stream
    {
        /// <summary>
        /// Wrapped source stream; every read is forwarded to it.
        /// </summary>
        private readonly Stream _stream;
        private readonly IProgressContext _progressContext;
        private readonly long _length;

        private long _bytesRead;

        /// <summary>
        /// Instantiate the observable stream.
        /// </summary>
        /// <param name="stream">the stream to be observed</param>
        /// <param name="progressContext">the progress context pertaining to the stream</param>
        public StreamWithProgress(Stream stream, IProgressContext progressContext)
        {
            if (progressContext == null)
            {
                throw new ArgumentNullException("progressContext");
            }

            _stream = stream;
            // The length is taken once here, because this wrapper's own Length throws. A null
            // stream fails on this line, since only the progress context is checked above.
            _length = stream.Length;
            _progressContext = progressContext;
            _bytesRead = 0;
        }

        /// <summary>
        /// Gets the current progress 0-1.
        /// </summary>
        /// <returns>the progress 0 -1</returns>
        public double GetProgress()
        {
            // Fraction of the captured length read so far. A zero-length stream gives 0/0, which
            // is NaN for doubles.
            return (double)_bytesRead / _length;
        }

        /// <summary>
        /// This stream is always readable,
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// This stream is never seekable.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// This stream is never writable,
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Flushing does nothing for this stream.
        /// </summary>
        public override void Flush()
        {
            // Do nothing.
        }

        /// <summary>
        /// This stream cannot return the length.
        /// </summary>
        public override long Length
        {
            get
            {
                // Callers must not ask this wrapper for its length; the source length is held in
                // _length instead.
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Gets the number of bytes read so far. The position cannot be set.
        /// </summary>
        public override long Position
        {
            get
            {
                // Position only counts the bytes passed through Read, starting at 0.
                return _bytesRead;
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Read bytes from the underlying stream and monitor progress.
        /// </summary>
        /// <param name="buffer">the buffer</param>
        /// <param name="offset">the offset</param>
        /// <param name="count">the count</param>
        /// <returns>the number of bytes read</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int c = _stream.Read(buffer, offset, count);
            _bytesRead += c;
            // Reported as a percentage, e.g. 512 of 2048 bytes read gives 25. It is also reported
            // when a read returns 0 at end of stream.
            _progressContext.UpdateProgress(GetProgress() * 100);

            return c;
        }

        /// <summary>
        /// It's not possible to change the position in this stream.
        /// </summary>
        /// <param name="offset">doesn't matter</param>
        /// <param name="origin">doesn't matter</param>
        /// <returns>it will throw an exception</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// It's not possible to change the length of this stream.
        /// </summary>
        /// <param name="value">doesn't matter</param>
        public override void SetLength(long value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// It isn't possible to write to this stream.
        /// </summary>
        /// <param name="buffer">doesn't matter</param>
        /// <param name="offset">doesn't matter</param>
        /// <param name="count">doesn't matter</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
