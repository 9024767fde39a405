/*
 * Opens each stored MIME part or attachment as a MimePartSubstream, built from the part's
 * OffsetInStore and SizeInStore and the single store object named by
 * storeObjectIdForMimePartsBodies. The public methods wrap lazy iterators into disposable
 * collections, so the caller owns the returned collection and must dispose it to release the
 * substreams. Attachments are wrapped in DisposableAttachmentData so that disposing them reaches
 * their content stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Common.Collections;
using Enterprise.Common.Logging;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Common.Mime;

namespace Enterprise.Scanning.Antiphishing
{
    public class MimePartsStorageReader
    {
        private readonly IComponentLogger _logger;
        private readonly IObjectStore _objectStore;

        public MimePartsStorageReader(IComponentLogger logger, IObjectStore objectStore)
        {
            _logger = logger;
            _objectStore = objectStore;
        }

        /// <summary>
        /// An empty array yields no streams.
        /// </summary>
        public IDisposableCollection<Stream> GetMimePartStreamsFromStoreStream(StoredMimePartModel[] mimePartsToRead, Guid storeObjectIdForMimePartsBodies)
        {
            return GetMimePartStreamsFromStoreStreamInternal(mimePartsToRead, storeObjectIdForMimePartsBodies).ToDisposableCollection();
        }

        public IDisposableCollection<DisposableAttachmentData> GetAttachmentStreamsFromStoreStream(StoredAttachmentMimePartModel[] attachmentsToRead, Guid storeObjectIdForMimePartsBodies)
        {
            return GetAttachmentStreamsFromStoreInternal(attachmentsToRead, storeObjectIdForMimePartsBodies).ToDisposableCollection();
        }

        /// <summary>
        /// Each attachment keeps its name and content type; only the body is read through the
        /// substream.
        /// </summary>
        private IEnumerable<DisposableAttachmentData> GetAttachmentStreamsFromStoreInternal(StoredAttachmentMimePartModel[] attachmentsToRead, Guid storeObjectIdForMimePartsBodies)
        {
            foreach (var mimePart in attachmentsToRead)
            {
                yield return new DisposableAttachmentData(
                    new AttachmentData(mimePart.AttachmentName, mimePart.ContentType, new MimePartSubstream(_logger, _objectStore, mimePart.OffsetInStore, mimePart.SizeInStore, storeObjectIdForMimePartsBodies)));
            }
        }

        /// <summary>
        /// yield return defers creating each substream until the sequence is enumerated.
        /// </summary>
        private IEnumerable<Stream> GetMimePartStreamsFromStoreStreamInternal(StoredMimePartModel[] mimePartsToRead, Guid storeObjectIdForMimePartsBodies)
        {
            foreach (var mimePart in mimePartsToRead)
            {
                yield return new MimePartSubstream(_logger, _objectStore, mimePart.OffsetInStore, mimePart.SizeInStore, storeObjectIdForMimePartsBodies);
            }
        }
    }
}
