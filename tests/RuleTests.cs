/*
 * Tests the rules behind the jobs: how URL verdicts rank, what time-outs and heuristic modes do,
 * and what scanning type, the WMUF switch and mailto links change. It also covers how malformed
 * URLs and engine failures are logged, loud or quiet, and the order the Kashell result and
 * detection-method text follow. Some tests run mails through the Harness. Others build a
 * MailCheckingResult directly with Result, so only the result helpers are exercised. The last test
 * reads MimePartSubstream ranges straight from the store.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Kashell;
using Enterprise.Eka.Interfaces;
using Xunit;

namespace Enterprise.Scanning.Antiphishing.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public sealed class RuleTests : IDisposable
    {
        /// <summary>
        /// A new harness per test keeps a CheckTimeout of zero from reaching other tests.
        /// </summary>
        private readonly Harness _harness = new Harness();

        public void Dispose() => _harness.Dispose();

        /// <summary>
        /// A result with the given verdict for the mime parts and one URL of each verdict given for the mime
        /// parts' WMUF, the subject's phishing and the subject's WMUF results.
        /// </summary>
        internal static MailCheckingResult Result(bool hasSilentDetect, AntiphishingScanVerdict mime, AntiphishingScanVerdict mimeWmuf,
            AntiphishingScanVerdict subject = AntiphishingScanVerdict.Clean, AntiphishingScanVerdict subjectWmuf = AntiphishingScanVerdict.Clean)
        {
            CheckedUrl[] Urls(AntiphishingScanVerdict verdict) => new[] { new CheckedUrl("http://" + verdict + ".test/", verdict) };
            // The mime result has no detected URLs, so only its verdict and hasSilentDetect count.
            return new MailCheckingResult(
                new CumulativeMimePartsCheckingResult(new MimePartsPhishingCheckingResult(mime, new DetectedInMimePartUrl[0], hasSilentDetect), Urls(mimeWmuf)),
                new CumulativeSubjectCheckingResult(Urls(subject), Urls(subjectWmuf)));
        }

        private AntiphishingScanVerdict MimeVerdict(MailCheckingResult result) => result.MimePartsCheckingResult.PhishingCheckingResult.Verdict;

        /// <summary>
        /// The body has no links and heuristics are off, so the verdict comes from checking the
        /// list URL by URL. The rows rank KSN over heuristic over database over Error over Clean. A
        /// detection outranks an Error, as in the third row.
        /// </summary>
        [Theory]
        [InlineData(AntiphishingScanVerdict.KsnDetectedThreat, "http://clean.test/ http://fail.test/ http://db.test/ http://heur.test/ http://ksn.test/")]
        [InlineData(AntiphishingScanVerdict.HeuristicDetectedThreat, "http://db.test/ http://heur.test/ http://fail.test/")]
        [InlineData(AntiphishingScanVerdict.DatabaseDetectedThreat, "http://fail.test/ http://db.test/ http://clean.test/")]
        [InlineData(AntiphishingScanVerdict.Error, "http://clean.test/ http://fail.test/")]
        [InlineData(AntiphishingScanVerdict.Clean, "http://clean.test/")]
        public void UrlByUrlVerdictTakesTheStrongestUrlVerdict(AntiphishingScanVerdict expected, string urls)
        {
            var result = _harness.CheckMail(Harness.Parameters(urls.Split(' '), HeuristicMailScannerMode.Disabled), "no links");

            Assert.Equal(expected, MimeVerdict(result));
            // Clean and failing URLs never appear among the detected URLs.
            Assert.DoesNotContain(result.MimePartsCheckingResult.PhishingCheckingResult.DetectedUrls, url => url.Url.Contains("clean") || url.Url.Contains("fail"));
        }

        [Fact]
        public void UrlByUrlCheckThatRunsOutOfTimeIsAnError()
        {
            // With no time left, even a clean URL gives Error rather than an empty result, unlike
            // the WMUF list with a zero budget.
            _harness.Checker.CheckTimeout = TimeSpan.Zero;

            Assert.Equal(AntiphishingScanVerdict.Error, MimeVerdict(_harness.CheckMail(Harness.Parameters(new[] { "http://clean.test/" }, HeuristicMailScannerMode.Disabled), "")));
        }

        [Fact]
        public void EngineVerdictIsMutedTimedOutOrFailed()
        {
            Assert.Equal(AntiphishingScanVerdict.HeuristicDetectedThreat, MimeVerdict(_harness.CheckMail(Harness.Parameters(new string[0]), "http://heur.test/")));
            // Muted hides the heuristic detection but keeps the database one.
            Assert.Equal(AntiphishingScanVerdict.Clean, MimeVerdict(_harness.CheckMail(Harness.Parameters(new string[0], HeuristicMailScannerMode.Muted), "http://heur.test/")));
            Assert.Equal(AntiphishingScanVerdict.DatabaseDetectedThreat, MimeVerdict(_harness.CheckMail(Harness.Parameters(new string[0], HeuristicMailScannerMode.Muted), "http://db.test/")));

            // Assert.Same requires the shared Error result itself.
            Assert.Same(MimePartsPhishingCheckingResult.Error, _harness.CheckMail(Harness.Parameters(new string[0]), "http://fail.test/").MimePartsCheckingResult.PhishingCheckingResult);
            // The engine failure is reported with an empty URL, hence the two spaces.
            Assert.Contains("error: Url  cannot be checked: Enterprise.Eka.Interfaces.EkaException", _harness.Log.ToString());

            _harness.Checker.CheckTimeout = TimeSpan.Zero;
            // With a zero timeout a mail without links is an Error, yet the next check still
            // reports ksn.test's KSN detection.
            Assert.Equal(AntiphishingScanVerdict.Error, MimeVerdict(_harness.CheckMail(Harness.Parameters(new string[0]), "no links")));
            Assert.Equal(AntiphishingScanVerdict.KsnDetectedThreat, MimeVerdict(_harness.CheckMail(Harness.Parameters(new string[0]), "http://ksn.test/")));
        }

        [Fact]
        public void ScanningTypeWmufSwitchAndMailtoChooseWhatIsChecked()
        {
            // With this scanning type the mime phishing verdict stays Clean while WMUF still
            // detects the listed URL.
            var onlyUrls = _harness.CheckMail(Harness.Parameters(new[] { "http://ksn.test/" }, type: AntiphishingScanningType.OnlyEnhancedScanProtectionUrls), "http://ksn.test/");
            Assert.Equal(AntiphishingScanVerdict.Clean, MimeVerdict(onlyUrls));
            Assert.Equal(AntiphishingScanVerdict.KsnDetectedThreat, Assert.Single(onlyUrls.MimePartsCheckingResult.WmufCheckingResult).Verdict);

            var noWmuf = _harness.CheckMail(Harness.Parameters(new[] { "http://ksn.test/" }, useWmuf: false), "http://ksn.test/");
            Assert.Equal(AntiphishingScanVerdict.KsnDetectedThreat, MimeVerdict(noWmuf));
            Assert.Empty(noWmuf.MimePartsCheckingResult.WmufCheckingResult);

            // A mailto link holding an @ address is dropped from WMUF. "mailto:db.test" is kept,
            // and the order is kept.
            var mailto = _harness.CheckMail(Harness.Parameters(new[] { "mailto:someone@db.test", "mailto:db.test", "http://db.test/" }), "");
            Assert.Equal(new[] { "mailto:db.test", "http://db.test/" }, mailto.MimePartsCheckingResult.WmufCheckingResult.Select(url => url.Url));
        }

        [Fact]
        public void UrlCheckersPassOverMalformedUrlsAndTurnEngineFailuresIntoErrors()
        {
            // bad-url is listed as phishing in both files, yet it is passed over as Clean.
            Assert.Equal(AntiphishingScanVerdict.Clean, _harness.UrlChecker.CheckUrlForPhishing("bad-url", new AntiphishingKsnSettings()));
            Assert.Equal(AntiphishingScanVerdict.Error, _harness.UrlChecker.CheckUrlForPhishing("http://fail.test/", new AntiphishingKsnSettings()));
            Assert.Equal(new[] { AntiphishingScanVerdict.Clean, AntiphishingScanVerdict.Error },
                _harness.WmufChecker.CheckedUrlList(new[] { "bad-url", "http://fail.test/" }, new WmufKsnSettings(), TimeSpan.FromSeconds(30)).Select(url => url.Verdict));
            Assert.Contains("support: Url 'bad-url' is not well formed.", _harness.Log.ToString());
            // Each checker logs fail.test once at support level. The code in each bases file is
            // one of the quiet codes in the theory below, so neither failure flushes.
            Assert.Equal(2, Regex.Matches(_harness.Log.ToString(), "support: Url http://fail.test/ cannot be checked").Count);
        }

        /// <summary>
        /// The three codes are reported quietly, at support level with the exception message and no
        /// flush, unless alwaysSaveMemoryLog is true. Any other code is loud: an error line with
        /// the exception type and one flush.
        /// </summary>
        [Theory]
        [InlineData(0x8000004Bu, false, false)]
        [InlineData(0x80000040u, false, false)]
        [InlineData(0x80000072u, false, false)]
        [InlineData(0x80000041u, false, true)]
        [InlineData(0x80000040u, true, true)]
        public void OnlyTheQuietEngineCodesAreReportedQuietly(uint code, bool alwaysSaveMemoryLog, bool loud)
        {
            new UrlCheckExceptionProcessor(_harness.Logger, _harness.Logger, _harness.Logger, alwaysSaveMemoryLog)
                .ProcessException("http://x.test/", new EkaException(code, "failed"));

            Assert.Contains(loud ? "error: Url http://x.test/ cannot be checked: Enterprise.Eka.Interfaces.EkaException" : "support: Url http://x.test/ cannot be checked: failed",
                _harness.Log.ToString());
            Assert.Equal(loud, _harness.Log.ToString().Contains("error: Url"));
            Assert.Equal(loud ? 1 : 0, _harness.Log.Flushes);
        }

        /// <summary>
        /// Each row gives the mime verdict, the silent-detect flag and the mime WMUF verdict. An
        /// Error without silent detect gives SuspiciousLinks. With silent detect, the mime verdict
        /// picks among the dangerous-link results, and a KSN WMUF verdict turns the KSN row into
        /// WithoutAction. Without silent detect, KSN in both places gives Clean.
        /// </summary>
        [Theory]
        [InlineData(KashellResult.SuspiciousLinks, AntiphishingScanVerdict.DatabaseDetectedThreat, false, AntiphishingScanVerdict.Error)]
        [InlineData(KashellResult.DetectedDangerousLinks, AntiphishingScanVerdict.DatabaseDetectedThreat, true, AntiphishingScanVerdict.DatabaseDetectedThreat)]
        [InlineData(KashellResult.DetectedDangerousLinksHeuristics, AntiphishingScanVerdict.HeuristicDetectedThreat, true, AntiphishingScanVerdict.DatabaseDetectedThreat)]
        [InlineData(KashellResult.DetectedDangerousLinksSource, AntiphishingScanVerdict.KsnDetectedThreat, true, AntiphishingScanVerdict.DatabaseDetectedThreat)]
        [InlineData(KashellResult.DetectedDangerousLinksWithoutAction, AntiphishingScanVerdict.KsnDetectedThreat, true, AntiphishingScanVerdict.KsnDetectedThreat)]
        [InlineData(KashellResult.Clean, AntiphishingScanVerdict.KsnDetectedThreat, false, AntiphishingScanVerdict.KsnDetectedThreat)]
        public void KashellResultFollowsItsOrderOfPrecedence(KashellResult expected, AntiphishingScanVerdict mimeVerdict, bool hasSilentDetect, AntiphishingScanVerdict wmufVerdict)
        {
            Assert.Equal(expected, Result(hasSilentDetect, mimeVerdict, wmufVerdict).GetKashellResult());
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void EveryPlaceOfAResultCountsForDetectionAndFailure(int place)
        {
            // Places 0 to 3 are the mime verdict, mime WMUF, subject and subject WMUF. The other
            // three stay Clean.
            MailCheckingResult With(AntiphishingScanVerdict verdict)
            {
                var verdicts = Enumerable.Repeat(AntiphishingScanVerdict.Clean, 4).ToArray();
                verdicts[place] = verdict;
                return Result(false, verdicts[0], verdicts[1], verdicts[2], verdicts[3]);
            }

            Assert.True(With(AntiphishingScanVerdict.HeuristicDetectedThreat).IsPhishingDetected());
            Assert.True(With(AntiphishingScanVerdict.KsnDetectedThreat).IsDetectedByKsn());
            Assert.True(With(AntiphishingScanVerdict.Error).IsMailCheckingFailure());
            // An Error alone is a failure, not a detection.
            Assert.False(With(AntiphishingScanVerdict.Error).IsPhishingDetected());
        }

        [Fact]
        public void DetectionMethodOfUrlsAloneStartsWithATabAndNamesEachVerdictOnce()
        {
            var result = Result(false, AntiphishingScanVerdict.Error, AntiphishingScanVerdict.DatabaseDetectedThreat, AntiphishingScanVerdict.Clean, AntiphishingScanVerdict.DatabaseDetectedThreat);

            // The Error mime verdict adds no mail section, so the text starts with the tab. Two
            // database WMUF verdicts are named once.
            Assert.Equal("\turl:{wmuf-detect-local}", PhishingVerdictHelper.GetDetectionMethod(result));
        }

        [Fact]
        public void MimePartSubstreamReadsOnlyItsRangeAndReleasesTheObjectWhenTheRangeIsOutside()
        {
            var id = _harness.Put("0123456789");
            // Offset 2 and size 5 over "0123456789" cover "23456".
            using (var substream = new MimePartSubstream(_harness.Logger, _harness.Store, 2, 5, id))
            {
                Assert.Equal("23456", substream.ConvertToString(AntiphishingScannerConstants.Encoding, true));
                var tail = new byte[4];
                // Seeking is relative to the range: 5 minus 2 gives position 3.
                Assert.Equal(3, substream.Seek(-2, SeekOrigin.End));
                // The read asks for 4 bytes but stops at the range's end, returning 2.
                Assert.Equal("56", AntiphishingScannerConstants.Encoding.GetString(tail, 0, substream.Read(tail, 0, tail.Length)));
            }

            // Offset 8 plus size 5 passes the 10-byte object, so the constructor throws.
            Assert.Throws<ContractViolationException>(() => new MimePartSubstream(_harness.Logger, _harness.Store, 8, 5, id));
            // FileShare.None opens only if no handle is left, so this proves the object was
            // released both after the failed constructor and after the using block.
            File.Open(Path.Combine(_harness.Folder, "store", id.ToString()), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }
    }
}
