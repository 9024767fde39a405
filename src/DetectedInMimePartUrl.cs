/*
 * Data-contract record of a URL found in a MIME part, together with its PhishingUrlVerdict; the
 * URL must not be null.
 */
using System;
using System.Runtime.Serialization;
using Enterprise.Common;

namespace Enterprise.Scanning.Antiphishing
{
	[DataContract]
	public sealed class DetectedInMimePartUrl
	{
		public DetectedInMimePartUrl(string url, PhishingUrlVerdict verdict)
		{
			// The anonymous object carries the value to the guard under the property name url.
			AdvancedGuard.CheckValuesNotNull(new { url });
			Url = url;
			Verdict = verdict;
		}

		[DataMember]
		public string Url { get; private set; }

		[DataMember]
		public PhishingUrlVerdict Verdict { get; private set; }

		public override string ToString()
		{
			return String.Format("DetectedInMimePartUrl(Url={0}, Verdict={1})", Url, Verdict);
		}
	}
}
