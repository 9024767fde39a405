/*
 * Data-contract result for MIME parts that joins one aggregate phishing result with per-URL Wmuf
 * results; Clean is a shared instance that holds the Clean phishing result and no URLs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Enterprise.Common;
using Enterprise.Common.Collections;

namespace Enterprise.Scanning.Antiphishing
{
    [DataContract]
    public sealed class CumulativeMimePartsCheckingResult
    {
        public CumulativeMimePartsCheckingResult(MimePartsPhishingCheckingResult phishingCheckingResult, IEnumerable<CheckedUrl> wmufCheckingResult)
        {
            PhishingCheckingResult = phishingCheckingResult;
            // ToArray materializes the sequence once, so a lazy source is not enumerated again
            // later.
            WmufCheckingResult = wmufCheckingResult.ToArray();
        }

        [DataMember]
        public MimePartsPhishingCheckingResult PhishingCheckingResult { get; private set; }

        [DataMember]
        public CheckedUrl[] WmufCheckingResult { get; private set; }

        public override string ToString()
        {
            // A null phishing result gives an empty first line; the Wmuf URLs follow on the next
            // line, joined by semicolons.
            return PhishingCheckingResult?.ToString() + Environment.NewLine + WmufCheckingResult.JoinToString("; ");
        }

        public static readonly CumulativeMimePartsCheckingResult Clean = new CumulativeMimePartsCheckingResult(MimePartsPhishingCheckingResult.Clean, Enumerable.Empty<CheckedUrl>());
    }
}
