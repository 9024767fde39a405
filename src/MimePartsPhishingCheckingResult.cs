/*
 * Aggregate phishing result for a mail's MIME parts: one verdict, the URLs detected in the parts
 * and a silent-detect flag. It is marked Serializable rather than DataContract. Error and Clean
 * are shared instances with no URLs and the flag off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Common.Collections;

namespace Enterprise.Scanning.Antiphishing
{
    [Serializable]
    public sealed class MimePartsPhishingCheckingResult
    {
        public MimePartsPhishingCheckingResult(AntiphishingScanVerdict scanVerdict, IEnumerable<DetectedInMimePartUrl> detectedUrls, bool hasSilentDetect)
        {
            Verdict = scanVerdict;
            // The detected URLs are materialized into an array once.
            DetectedUrls = detectedUrls.ToArray();
            HasSilentDetect = hasSilentDetect;
        }

        public AntiphishingScanVerdict Verdict { get; private set; }
        /// <summary>
        /// GetKashellResult reads this flag only after every verdict check has come up empty.
        /// </summary>
        public bool HasSilentDetect { get; private set; }
        public DetectedInMimePartUrl[] DetectedUrls { get; private set; }

        public override string ToString()
        {
            return $"MimePartPhishingCheckingResult(Verdict={Verdict}, DetectedUrls=[{DetectedUrls.JoinToString(", ")}]";
        }

        public static readonly MimePartsPhishingCheckingResult Error = new MimePartsPhishingCheckingResult(AntiphishingScanVerdict.Error, Enumerable.Empty<DetectedInMimePartUrl>(), false);
        public static readonly MimePartsPhishingCheckingResult Clean = new MimePartsPhishingCheckingResult(AntiphishingScanVerdict.Clean, Enumerable.Empty<DetectedInMimePartUrl>(), false);
    }
}
