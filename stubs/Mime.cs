// Replaces the outside assemblies Enterprise.Common.Mailing, Enterprise.Common.Mime and
// Enterprise.Scanning.Common.Mime for this project: the mail part models the library reads.
using System;

namespace Enterprise.Common.Mailing
{
    [Serializable]
    public sealed class AntispamMessageAttachment
    {
        public AntispamMessageAttachment(string fileName, string contentType, Guid storedContentId)
        {
            FileName = fileName;
            ContentType = contentType;
            StoredContentId = storedContentId;
        }

        public string FileName { get; }
        public string ContentType { get; }
        public Guid StoredContentId { get; }
    }
}

namespace Enterprise.Common.Mime
{
    /// <summary>
    /// Owns its content: disposing the attachment stream disposes the content.
    /// </summary>
    public sealed class AttachmentStream<T> : IDisposable where T : IDisposable
    {
        public AttachmentStream(string fileName, string contentType, T content)
        {
            FileName = fileName;
            ContentType = contentType;
            Content = content;
        }

        public string FileName { get; }
        public string ContentType { get; }
        public T Content { get; }

        public void Dispose()
        {
            Content.Dispose();
        }
    }
}

namespace Enterprise.Scanning.Common.Mime
{
    [Serializable]
    public class StoredMimePartModel
    {
        public StoredMimePartModel(long offsetInStore, long sizeInStore)
        {
            OffsetInStore = offsetInStore;
            SizeInStore = sizeInStore;
        }

        public long OffsetInStore { get; }
        public long SizeInStore { get; }
    }

    [Serializable]
    public sealed class StoredAttachmentMimePartModel : StoredMimePartModel
    {
        public StoredAttachmentMimePartModel(string attachmentName, string contentType, long offsetInStore, long sizeInStore)
            : base(offsetInStore, sizeInStore)
        {
            AttachmentName = attachmentName;
            ContentType = contentType;
        }

        public string AttachmentName { get; }
        public string ContentType { get; }
    }
}
