/*
 * Chains attachment conversions: a stored attachment descriptor becomes an AttachmentStream over
 * the object opened from the store by its StoredContentId, and that stream becomes AttachmentData
 * over the object's stream.
 */
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Common.Mailing;
using Enterprise.Common.Mime;
using Enterprise.ObjectStore;

namespace Enterprise.Scanning.Antiphishing
{
    public static class AttachmentStreamExtensions
    {
        public static AttachmentStream<IStoreObject> ToAttachmentStream(this AntispamMessageAttachment attachment, IObjectStore objectStore)
        {
            // The opened store object stays open inside the returned stream.
            return new AttachmentStream<IStoreObject>(attachment.FileName, attachment.ContentType, objectStore.OpenObject(attachment.StoredContentId));
        }

        public static AttachmentData ToAttachmentData(this AttachmentStream<IStoreObject> attachment)
        {
            return new AttachmentData(attachment.FileName, attachment.ContentType, attachment.Content.Stream);
        }
    }
}
