/*
 * Owns an AttachmentData so that its content stream can be released through IDisposable, which is
 * how MimePartsStorageReader hands out attachment substreams.
 */
using System;
using Enterprise.Antiphishing.Interfaces;

namespace Enterprise.Scanning.Antiphishing
{
    public class DisposableAttachmentData : IDisposable
    {
        public DisposableAttachmentData(AttachmentData ownedAttachmentData)
        {
            OwnedAttachmentData = ownedAttachmentData;
        }

        public AttachmentData OwnedAttachmentData { get; }

        public void Dispose()
        {
            OwnedAttachmentData.Content.Dispose();
        }
    }
}
