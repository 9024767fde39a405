/*
 * Builds a short text describing how a mail was flagged, from a MailCheckingResult. The single
 * MIME-part phishing verdict becomes a mail section, and the per-URL subject phishing results plus
 * the MIME-part and subject WMUF results become a url section. Each verdict is rendered by
 * AntiphishingScanVerdictToString with an ap or wmuf prefix; non-threat verdicts render empty and
 * are dropped, so a mail with no threat verdicts yields an empty string.
 */
using System.Linq;
using System.Text;
using Enterprise.Common;
using Enterprise.Common.Collections;

namespace Enterprise.Scanning.Antiphishing
{
    public static class PhishingVerdictHelper
    {
        public static string GetDetectionMethod(MailCheckingResult checkingResult)
        {
            var detectionMethod = new StringBuilder();

            var mailVerdict = AntiphishingScanVerdictToString(checkingResult.MimePartsCheckingResult.PhishingCheckingResult.Verdict);
            // Clean and Error render empty, so no mail section is written for them.
            if (mailVerdict.IsNotBlank())
            {
                detectionMethod.Append("mail:{" + mailVerdict + "}");
            }

            // Order is subject phishing results, then MIME-part WMUF results, then subject WMUF
            // results; blanks are removed before Distinct, so two subject URLs both detected
            // locally yield a single ap-detect-local.
            var urlVerdicts = checkingResult.SubjectCheckingResult.PhishingCheckingResult
                                            .Select(result => AntiphishingScanVerdictToString(result.Verdict))
                                            .Concat(checkingResult.MimePartsCheckingResult.WmufCheckingResult
                                                                  .Select(result => AntiphishingScanVerdictToString(result.Verdict, isWmuf: true)))
                                            .Concat(checkingResult.SubjectCheckingResult.WmufCheckingResult
                                                                  .Select(result => AntiphishingScanVerdictToString(result.Verdict, isWmuf: true)))
                                           .Where(result => result.IsNotBlank())
                                           .Distinct()
                                           .ToList();

            if (urlVerdicts.Any())
            {
                // The tab is written even when there is no mail section, so the text can start
                // with a tab. Example of a full result: mail:{ap-detect-heur} then a tab and
                // url:{ap-detect-cloud, wmuf-detect-local}.
                detectionMethod.Append("\turl:{" + urlVerdicts.JoinToString(", ") + "}");
            }

            return detectionMethod.ToString();
        }

        private static string AntiphishingScanVerdictToString(AntiphishingScanVerdict verdict, bool isWmuf = false)
        {
            string verdictString;
            switch (verdict)
            {
                case AntiphishingScanVerdict.DatabaseDetectedThreat:
                    verdictString = "detect-local";
                    break;

                case AntiphishingScanVerdict.KsnDetectedThreat:
                    verdictString = "detect-cloud";
                    break;

                case AntiphishingScanVerdict.HeuristicDetectedThreat:
                    verdictString = "detect-heur";
                    break;

                default:
                    verdictString = string.Empty;
                    break;
            }

            // Non-threat verdicts stay empty and get no prefix, which is what lets the callers
            // filter them out.
            if (!verdictString.IsNotBlank())
                return verdictString;

            // Example: KsnDetectedThreat with isWmuf true gives wmuf-detect-cloud; with isWmuf
            // false it gives ap-detect-cloud.
            return (isWmuf ? "wmuf" : "ap") + "-" + verdictString;
        }
    }
}
