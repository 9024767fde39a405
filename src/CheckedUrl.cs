/*
 * Data-contract record that pairs a checked URL with its scan verdict; it is the element type of
 * the subject and Wmuf result arrays.
 */
using System;
using System.Runtime.Serialization;

namespace Enterprise.Scanning.Antiphishing
{
	[DataContract]
	public sealed class CheckedUrl
	{
		public CheckedUrl(string url, AntiphishingScanVerdict scanVerdict)
		{
			Url = url;
			Verdict = scanVerdict;
		}

		[DataMember]
		public string Url { get; private set; }

		[DataMember]
		public AntiphishingScanVerdict Verdict { get; private set; }

		public override string ToString()
		{
			return String.Format("CheckedUrl(Url={0}, Verdict={1})", Url, Verdict);
		}
	}
}
