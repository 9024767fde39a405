/*
 * Exposes a read-only window of an object in the object store as a stream of its own, so one MIME
 * part body can be read without reaching bytes outside it. The constructor opens the store object
 * and rejects a window that runs past the end of its stream. Position is kept relative to the
 * window, and each Read first seeks the underlying stream to window start plus Position, so the
 * underlying position between calls does not affect what is read. Disposing the substream disposes
 * the store object it opened.
 */
using System;
using System.IO;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Common.Threading;
using Enterprise.ObjectStore;

namespace Enterprise.Scanning.Antiphishing
{
    /// <summary>
    /// Used to provide isolated and safe work with a part of a big stream
    /// </summary>
    [Concurrent]
    public class MimePartSubstream : Stream
    {
        /// <summary>
        /// Opened in the constructor and owned by this instance; released in Dispose.
        /// </summary>
        private readonly IStoreObject _storeObject;
        /// <summary>
        /// Absolute start of the window in the underlying stream; substream Position 0 maps here.
        /// </summary>
        private readonly long _subStreamBeginOffset;
        private readonly long _size;

        public MimePartSubstream(IComponentLogger logger, IObjectStore objectStore, long subStreamBeginOffset, long size, Guid storeObjectIdForMimePartsBodies)
        {
            _subStreamBeginOffset = subStreamBeginOffset;
            _size = size;
            _storeObject = objectStore.OpenObject(storeObjectIdForMimePartsBodies);
            logger.WriteVerbose(String.Format("Substream PARAMETERS[length = {0}, offset = {1}, size = {2}]", _storeObject.Size, subStreamBeginOffset, size));

            // The window must fit inside the stream: offset 900 with size 200 on a 1000-byte
            // stream fails. The store object is disposed before throwing because no instance will
            // exist to dispose it later.
            if (subStreamBeginOffset + size > _storeObject.Stream.Length)
            {
                _storeObject.Dispose();
                throw new ContractViolationException(String.Format("Substream is outside [length = {0}, offset = {1}, size = {2}]", _storeObject.Size,
                                                                                                                                    subStreamBeginOffset, size));
            }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return _storeObject.Stream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { return _size; }
        }

        /// <summary>
        /// Window-relative and unchecked; setting it does not move the underlying stream, which
        /// Read makes up for by seeking on every call.
        /// </summary>
        public override long Position { get; set; }

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    // Converts the window-relative offset to an absolute one: offset 10 with a
                    // window start of 500 seeks to 510.
                    _storeObject.Stream.Seek(offset + _subStreamBeginOffset, SeekOrigin.Begin);
                    Position = offset;
                    break;

                case SeekOrigin.Current:
                    // Moves the underlying stream and Position by the same delta.
                    _storeObject.Stream.Seek(offset, SeekOrigin.Current);
                    Position = Position + offset;
                    break;

                case SeekOrigin.End:
                    // Offset is added to the end, so a negative offset moves backwards.
                    _storeObject.Stream.Seek(_subStreamBeginOffset + _size + offset, SeekOrigin.Begin);
                    // Example: size 100 and offset -10 give Position 90.
                    Position = _size + offset;
                    break;

                default:
                    // Any value outside the three SeekOrigin members is rejected.
                    throw new InvalidEnumValueException(origin);
            }
            return Position;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Seeking here keeps reads correct even when Position was set directly instead of
            // through Seek.
            _storeObject.Stream.Seek(_subStreamBeginOffset + Position, SeekOrigin.Begin);
            // Reads are clamped to the substream end. Example: Length 100, Position 90, count 50
            // gives 10 bytes; a Position past the end gives 0.
            var numberOfBytesToRead = (int) Math.Max(0, Math.Min(count, Length - Position));
            // A short read from the underlying stream is rejected by the guard rather than
            // returned, since the constructor checked that the window lies within the stream
            // length.
            Guard.CheckTrue(_storeObject.Stream.Read(buffer, offset, numberOfBytesToRead) == numberOfBytesToRead, "unexpected read result");
            Position = Position + numberOfBytesToRead;
            return numberOfBytesToRead;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the store object opened in the constructor.
            _storeObject.Dispose();
        }
    }
}
