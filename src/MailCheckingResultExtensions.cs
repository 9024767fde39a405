/*
 * Reads verdicts out of a MailCheckingResult, which holds four places: the aggregate MIME-parts
 * phishing verdict, the MIME-parts Wmuf URLs, the subject phishing URLs and the subject Wmuf URLs.
 * The predicates test these places for a given verdict or for any threat verdict, and
 * GetKashellResult reduces them to a single KashellResult by a fixed priority. All members expect
 * the nested results and arrays to be non-null.
 */
using System.Linq;
using Enterprise.Common;
using Enterprise.Common.Kashell;

namespace Enterprise.Scanning.Antiphishing
{
    public static class MailCheckingResultExtensions
    {
        public static bool IsPhishingDetected(this MailCheckingResult mailCheckingResult)
        {
            return HasPhishingDetectInMimeParts(mailCheckingResult) || HasPhishingDetectInSubject(mailCheckingResult);
        }

        /// <summary>
        /// True when any of the four places reports KsnDetectedThreat.
        /// </summary>
        public static bool IsDetectedByKsn(this MailCheckingResult mailCheckingResult)
        {
            return HasWmufOrAntiphishingVerdict(mailCheckingResult, AntiphishingScanVerdict.KsnDetectedThreat);
        }

        /// <summary>
        /// Checks the same four places as HasWmufOrAntiphishingVerdict does with Error, and is true
        /// if any one of them reports Error.
        /// </summary>
        public static bool IsMailCheckingFailure(this MailCheckingResult checkingResult)
        {
            return checkingResult.MimePartsCheckingResult.PhishingCheckingResult.Verdict == AntiphishingScanVerdict.Error
                   || checkingResult.MimePartsCheckingResult.WmufCheckingResult.Any(result => result.Verdict == AntiphishingScanVerdict.Error)
                   || checkingResult.SubjectCheckingResult.PhishingCheckingResult.Any(result => result.Verdict == AntiphishingScanVerdict.Error)
                   || checkingResult.SubjectCheckingResult.WmufCheckingResult.Any(result => result.Verdict == AntiphishingScanVerdict.Error);
        }

        public static bool HasWmufOrAntiphishingVerdict(this MailCheckingResult mailCheckingResult, AntiphishingScanVerdict scanVerdict)
        {
            return HasAntiphishingVerdict(mailCheckingResult, scanVerdict) || HasWmufVerdict(mailCheckingResult, scanVerdict);
        }

        /// <summary>
        /// Antiphishing here means the aggregate MIME-parts verdict or any subject phishing URL;
        /// Wmuf URLs are left to HasWmufVerdict.
        /// </summary>
        public static bool HasAntiphishingVerdict(this MailCheckingResult mailCheckingResult, AntiphishingScanVerdict scanVerdict)
        {
            return mailCheckingResult.MimePartsCheckingResult.PhishingCheckingResult.Verdict == scanVerdict ||
                   mailCheckingResult.SubjectCheckingResult.PhishingCheckingResult.Any(item => item.Verdict == scanVerdict);
        }

        public static bool HasWmufVerdict(this MailCheckingResult mailCheckingResult, AntiphishingScanVerdict scanVerdict)
        {
            return mailCheckingResult.MimePartsCheckingResult.WmufCheckingResult.Any(item => item.Verdict == scanVerdict) ||
                   mailCheckingResult.SubjectCheckingResult.WmufCheckingResult.Any(item => item.Verdict == scanVerdict);
        }

        /// <summary>
        /// The checks run in priority order, so an Error anywhere returns SuspiciousLinks even
        /// beside a detection: a MIME verdict of DatabaseDetectedThreat plus one subject Wmuf URL
        /// with Error gives SuspiciousLinks, not DetectedDangerousLinks.
        /// </summary>
        public static KashellResult GetKashellResult(this MailCheckingResult checkingResult)
        {
            if (HasWmufOrAntiphishingVerdict(checkingResult, AntiphishingScanVerdict.Error))
                return KashellResult.SuspiciousLinks;

            if (HasAntiphishingVerdict(checkingResult, AntiphishingScanVerdict.DatabaseDetectedThreat))
                return KashellResult.DetectedDangerousLinks;

            if (HasAntiphishingVerdict(checkingResult, AntiphishingScanVerdict.HeuristicDetectedThreat))
                return KashellResult.DetectedDangerousLinksHeuristics;

            // Only database detections in Wmuf results are mapped here. KsnDetectedThreat has no
            // branch, so on its own it falls through to the silent-detect check or to Clean.
            if (HasWmufVerdict(checkingResult, AntiphishingScanVerdict.DatabaseDetectedThreat))
                return KashellResult.DetectedDangerousLinksSource;

            // Silent detects are read only from the MIME-parts phishing result.
            if (checkingResult.MimePartsCheckingResult.PhishingCheckingResult.HasSilentDetect)
                return KashellResult.DetectedDangerousLinksWithoutAction;
            
            return KashellResult.Clean;
        }

        /// <summary>
        /// The || and Any stop at the first threat, so any later verdict is never passed to
        /// IsPhishingVerdict.
        /// </summary>
        private static bool HasPhishingDetectInMimeParts(this MailCheckingResult mailCheckingResult)
        {
            return IsPhishingVerdictForMimePart(mailCheckingResult.MimePartsCheckingResult.PhishingCheckingResult) ||
                   mailCheckingResult.MimePartsCheckingResult.WmufCheckingResult.Any(item => IsPhishingVerdict(item.Verdict));
        }

        private static bool HasPhishingDetectInSubject(this MailCheckingResult mailCheckingResult)
        {
            return mailCheckingResult.SubjectCheckingResult.PhishingCheckingResult.Any(IsPhishingVerdictForUrl)
                || mailCheckingResult.SubjectCheckingResult.WmufCheckingResult.Any(IsPhishingVerdictForUrl);
        }

        private static bool IsPhishingVerdictForMimePart(MimePartsPhishingCheckingResult mimePartsPhishingCheckingResult)
        {
            return IsPhishingVerdict(mimePartsPhishingCheckingResult.Verdict);
        }

        private static bool IsPhishingVerdictForUrl(CheckedUrl checkedUrl)
        {
            return IsPhishingVerdict(checkedUrl.Verdict);
        }

        /// <summary>
        /// DatabaseDetectedThreat, KsnDetectedThreat and HeuristicDetectedThreat count as phishing,
        /// while Clean and Error do not. Any other value throws InvalidEnumValueException, which
        /// IsPhishingDetected then propagates.
        /// </summary>
        private static bool IsPhishingVerdict(AntiphishingScanVerdict scanVerdict)
        {
            switch (scanVerdict)
            {
                case AntiphishingScanVerdict.DatabaseDetectedThreat:
                case AntiphishingScanVerdict.KsnDetectedThreat:
                case AntiphishingScanVerdict.HeuristicDetectedThreat:
                    return true;

                case AntiphishingScanVerdict.Clean:
                case AntiphishingScanVerdict.Error:
                    return false;

                default:
                    throw new InvalidEnumValueException(scanVerdict);
            }
        }
    }
}
