/*
 * Immutable, serializable bundle that carries antiphishing check parameters together with the IDs
 * of mail parts stored elsewhere and the attachment descriptors; all three values are set once in
 * the constructor.
 */
using System;
using Enterprise.Common.Mailing;

namespace Enterprise.Scanning.Antiphishing
{
	[Serializable]
	public class AntiphishingCheckMailParametersWithExternalExtractedMimeParts
	{
		public AntiphishingCheckMailParametersWithExternalExtractedMimeParts(Guid[] storedMailPartIds, AntispamMessageAttachment[] attachments, AntiphishingCheckMailParameters antiphishingCheckMailParameters)
		{
			StoredMailPartIds = storedMailPartIds;
			Attachments = attachments;
			AntiphishingCheckMailParameters = antiphishingCheckMailParameters;
		}

		public AntiphishingCheckMailParameters AntiphishingCheckMailParameters { get; }
		public Guid[] StoredMailPartIds { get; }
		public AntispamMessageAttachment[] Attachments { get; }
	}
}
