/*
 * Serializable bundle of antiphishing check parameters plus where the extracted MIME parts live:
 * one store object ID that holds every part body, and per-part models for body parts and
 * attachments. The ID and the model arrays match the inputs of MimePartsStorageReader, which opens
 * each part as a substream of that store object.
 */
using Enterprise.Scanning.Common.Mime;
using System;

namespace Enterprise.Scanning.Antiphishing
{
	[Serializable]
	public class AntiphishingCheckMailParametersWithJalsanorExtractedMimeParts
	{
        public AntiphishingCheckMailParametersWithJalsanorExtractedMimeParts(Guid storeObjectIdForMimePartsBodies, StoredMimePartModel[] storedMimeParts, StoredAttachmentMimePartModel[] storedAttachments, AntiphishingCheckMailParameters antiphishingCheckMailParameters)
        {
            StoreObjectIdForMimePartsBodies = storeObjectIdForMimePartsBodies;
            StoredMimeParts = storedMimeParts;
            StoredAttachments = storedAttachments;
            AntiphishingCheckMailParameters = antiphishingCheckMailParameters;
        }

        public AntiphishingCheckMailParameters AntiphishingCheckMailParameters { get; }

        /// <summary>
        /// Produces one line of name: value pairs; the array properties appear through their
        /// default ToString text.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(AntiphishingCheckMailParameters)}: {AntiphishingCheckMailParameters}, " +
                   $"{nameof(StoreObjectIdForMimePartsBodies)}: {StoreObjectIdForMimePartsBodies}, {nameof(StoredMimeParts)}: " +
                   $"{StoredMimeParts}, {nameof(StoredAttachments)}: {StoredAttachments}";
        }

        public Guid StoreObjectIdForMimePartsBodies { get; }
		public StoredMimePartModel[] StoredMimeParts { get; }
		public StoredAttachmentMimePartModel[] StoredAttachments { get; }
	}
}
