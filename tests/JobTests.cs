/*
 * Runs each main job of the library once, end to end, through a new Harness per test. Mail checks
 * go through the pool adapter over the URLs written into the bases files. The single-URL checkers,
 * the exception processor and the result helpers are called directly. Assertions read verdicts,
 * detected URLs and log text, so they depend on the exact verdicts in the bases files and on the
 * logger's "level: message" format.
 */
using System;
using System.IO;
using System.Linq;
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Common.Kashell;
using Enterprise.Common.Mailing;
using Enterprise.Scanning.Common.Mime;
using Xunit;

namespace Enterprise.Scanning.Antiphishing.Tests
{
    /// <summary>
    /// One test a job of the library.
    /// </summary>
    public sealed class JobTests : IDisposable
    {
        /// <summary>
        /// Dispose deletes this harness's folder after each test.
        /// </summary>
        private readonly Harness _harness = new Harness();

        public void Dispose() => _harness.Dispose();

        [Fact]
        public void CheckMailDetectsListedUrlsInSeparatelyStoredPartsAndAttachments()
        {
            // The attachment's text is stored as a separate object and referred to by its Guid.
            // ksn.test appears only here, not in the URL list given to the check.
            var attachment = new AntispamMessageAttachment("a.txt", "text/plain", _harness.Put("open http://ksn.test/"));
            var result = _harness.Adapter.CheckMail(new AntiphishingCheckMailParametersWithExternalExtractedMimeParts(
                new[] { _harness.Put("see http://heur.test/") }, new[] { attachment }, Harness.Parameters(new[] { "http://heur.test/" })));

            // The overall verdict comes from ksn.test in the attachment rather than heur.test in
            // the body. UrlByUrlVerdictTakesTheStrongestUrlVerdict shows a KSN detection
            // outranking a heuristic one.
            Assert.Equal(AntiphishingScanVerdict.KsnDetectedThreat, result.MimePartsCheckingResult.PhishingCheckingResult.Verdict);
            // Assert.Equal compares sequences in order, so the test fixes the body part's URL
            // ahead of the attachment's URL.
            Assert.Equal(new[] { "http://heur.test/ HeuristicDetectedThreat", "http://ksn.test/ KsnDetectedThreat" },
                result.MimePartsCheckingResult.PhishingCheckingResult.DetectedUrls.Select(url => url.Url + " " + url.Verdict));
            // The single WMUF entry matches the one URL passed in the list. heur.test has no line
            // in wmuf_urls.txt, so it is Clean.
            Assert.Equal(AntiphishingScanVerdict.Clean, Assert.Single(result.MimePartsCheckingResult.WmufCheckingResult).Verdict);
            Assert.True(result.IsPhishingDetected());
        }

        [Fact]
        public void CheckJalsanorParsedMailReadsPartsAndAttachmentsAtTheirOffsets()
        {
            const string mail = "part http://heur.test/ |gap http://ksn.test/ |attached http://db.test/";
            var attachmentOffset = mail.IndexOf("attached", StringComparison.Ordinal);
            var result = _harness.Adapter.CheckJalsanorParsedMail(new AntiphishingCheckMailParametersWithJalsanorExtractedMimeParts(
                _harness.Put(mail), new[] { new StoredMimePartModel(0, mail.IndexOf('|')) },
                new[] { new StoredAttachmentMimePartModel("a.txt", "text/plain", attachmentOffset, mail.Length - attachmentOffset) },
                Harness.Parameters(new string[0])));

            // The URL list is empty, so URLs come only from reading the stored ranges. The db.test
            // database detection outranks heur.test's heuristic one.
            Assert.Equal(AntiphishingScanVerdict.DatabaseDetectedThreat, result.MimePartsCheckingResult.PhishingCheckingResult.Verdict);
            // Order() sorts the URLs, so this assertion does not depend on the order they were
            // found in.
            Assert.Equal(new[] { "http://db.test/", "http://heur.test/" }, result.MimePartsCheckingResult.PhishingCheckingResult.DetectedUrls.Select(url => url.Url).Order());
        }

        [Fact]
        public void WithTheJalsanorParserDisabledUrlsComeFromThePartsAndTheSubjectIsChecked()
        {
            var parameters = Harness.Parameters(new string[0], subject: "Re: http://ksn.test/");
            MailCheckingResult[] results = null;
            // Both mail paths run while the variable is set. Their results are asserted after
            // WithVariable has restored it.
            Harness.WithVariable("JALSANOR_URL_PARSER_DISABLED", () => results = new[]
            {
                _harness.CheckMail(parameters, "body http://db.test/"), _harness.CheckJalsanorParsedMail(parameters, "body http://db.test/")
            });

            Assert.All(results, result =>
            {
                // The parameters carry no URL list, so WMUF finds db.test in the body text. Both
                // paths give the same answer.
                Assert.Equal("http://db.test/ DatabaseDetectedThreat", Assert.Single(result.MimePartsCheckingResult.WmufCheckingResult.Select(url => url.Url + " " + url.Verdict)));
                // The subject's URL is checked by both the antiphishing and WMUF checkers, and
                // each gives its KSN verdict.
                Assert.Equal("http://ksn.test/ KsnDetectedThreat", Assert.Single(result.SubjectCheckingResult.PhishingCheckingResult.Select(url => url.Url + " " + url.Verdict)));
                Assert.Equal("http://ksn.test/ KsnDetectedThreat", Assert.Single(result.SubjectCheckingResult.WmufCheckingResult.Select(url => url.Url + " " + url.Verdict)));
            });
        }

        [Fact]
        public void AntiphishingUrlCheckerChecksOneUrl()
        {
            Assert.Equal(AntiphishingScanVerdict.HeuristicDetectedThreat, _harness.UrlChecker.CheckUrlForPhishing("http://heur.test/", new AntiphishingKsnSettings()));
        }

        [Fact]
        public void WmufUrlsCheckerChecksUrlsWithinTheTimeBudget()
        {
            var urls = new[] { "http://ksn.test/", "http://db.test/", "http://clean.test/" };

            // Verdicts come back in input order. With a zero budget, no URL is checked and the
            // list is empty rather than holding Error entries.
            Assert.Equal(new[] { AntiphishingScanVerdict.KsnDetectedThreat, AntiphishingScanVerdict.DatabaseDetectedThreat, AntiphishingScanVerdict.Clean },
                _harness.WmufChecker.CheckedUrlList(urls, new WmufKsnSettings(), TimeSpan.FromSeconds(30)).Select(url => url.Verdict));
            Assert.Empty(_harness.WmufChecker.CheckedUrlList(urls, new WmufKsnSettings(), TimeSpan.Zero));
            // Only detected URLs are logged, so clean.test has no line.
            Assert.Contains("Wmuf engine detected threat url http://db.test/. Verdict: DatabaseDetectedThreat", _harness.Log.ToString());
            Assert.DoesNotContain("threat url http://clean.test/", _harness.Log.ToString());
        }

        [Fact]
        public void UrlCheckExceptionProcessorReportsAFailedCheck()
        {
            // An exception that is not from the engine is reported at error level with its full
            // text.
            new UrlCheckExceptionProcessor(_harness.Logger, _harness.Logger, _harness.Logger, false).ProcessException("http://x.test/", new IOException("boom"));

            Assert.Contains("error: Url http://x.test/ cannot be checked: System.IO.IOException: boom", _harness.Log.ToString());
            // One Flush comes from the logger acting as memory-log flusher.
            // OnlyTheQuietEngineCodesAreReportedQuietly shows quiet reports do not flush.
            Assert.Equal(1, _harness.Log.Flushes);
        }

        [Fact]
        public void HeuristicModeIsPickedFromDmarcHeaders()
        {
            // A failed and a passed DmarcAF header together give Disabled. A failed one alone
            // gives Enabled. A line that only contains the text after another header name counts
            // as no DmarcAF header and gives Muted.
            Assert.Equal(HeuristicMailScannerMode.Disabled, HeuristicMailScannerModeHelper.GetHeuristicMailScannerMode(new[] { "DmarcAF: failed", "DmarcAF: passed" }));
            Assert.Equal(HeuristicMailScannerMode.Enabled, HeuristicMailScannerModeHelper.GetHeuristicMailScannerMode(new[] { "DmarcAF: failed" }));
            Assert.Equal(HeuristicMailScannerMode.Muted, HeuristicMailScannerModeHelper.GetHeuristicMailScannerMode(new[] { "Subject: DmarcAF: passed" }));
        }

        [Fact]
        public void MailHandlingDecisionsAreReadFromAResult()
        {
            // The arguments are a clean mime verdict, an Error in the mime WMUF result and a KSN
            // detection in the subject.
            var result = RuleTests.Result(false, AntiphishingScanVerdict.Clean, AntiphishingScanVerdict.Error, AntiphishingScanVerdict.KsnDetectedThreat);

            Assert.True(result.IsPhishingDetected());
            Assert.True(result.IsDetectedByKsn());
            Assert.True(result.IsMailCheckingFailure());
            // The Error makes the Kashell result SuspiciousLinks even though a KSN detection is
            // present.
            Assert.Equal(KashellResult.SuspiciousLinks, result.GetKashellResult());
            // The shared Clean result shows neither detection nor failure.
            Assert.False(MailCheckingResult.Clean.IsPhishingDetected() || MailCheckingResult.Clean.IsMailCheckingFailure());
        }

        [Fact]
        public void DetectionMethodNamesTheMailAndUrlVerdicts()
        {
            var result = RuleTests.Result(false, AntiphishingScanVerdict.DatabaseDetectedThreat, AntiphishingScanVerdict.KsnDetectedThreat, AntiphishingScanVerdict.HeuristicDetectedThreat);

            // The database mime verdict fills the mail section. The url section names the
            // subject's heuristic verdict before the mime WMUF's KSN one, with a tab between the
            // sections. The clean subject WMUF adds nothing.
            Assert.Equal("mail:{ap-detect-local}\turl:{ap-detect-heur, wmuf-detect-cloud}", PhishingVerdictHelper.GetDetectionMethod(result));
        }

        [Fact]
        public void PoolAdapterChecksThroughThePoolAndAnswersCleanWhileShuttingDown()
        {
            Assert.True(_harness.CheckMail(Harness.Parameters(new string[0]), "http://db.test/").IsPhishingDetected());
            _harness.State.IsShuttingDown = true;

            // Assert.Same requires the shared Clean object itself. That is the valueOnShutdown the
            // pool adapter returns without taking an object or making a call.
            Assert.Same(MailCheckingResult.Clean, _harness.CheckMail(Harness.Parameters(new string[0]), "http://db.test/"));
            Assert.Same(MailCheckingResult.Clean, _harness.CheckJalsanorParsedMail(Harness.Parameters(new string[0]), "http://db.test/"));
        }

        [Fact]
        public void TestModeFailsApErrorMailsBeforeTheCheckerRuns()
        {
            // The subject is lower case. Only this subject fails; other mails in test mode are
            // still checked.
            var parameters = Harness.Parameters(new string[0], subject: "re: ap_error");

            Harness.WithVariable("PRODUCT_TEST_MODE", () =>
            {
                // Both mail paths throw InvalidOperationException, the type the test-mode check
                // raises.
                Assert.Throws<InvalidOperationException>(() => _harness.CheckMail(parameters, "http://db.test/"));
                Assert.Throws<InvalidOperationException>(() => _harness.CheckJalsanorParsedMail(parameters, "http://db.test/"));
                // No "Urls arrived" line is logged, so the failure comes before the checker logs
                // any URLs.
                Assert.DoesNotContain("Urls arrived", _harness.Log.ToString());
                // The pool has one object, so this check succeeds only if the failed calls gave it
                // back.
                Assert.True(_harness.CheckMail(Harness.Parameters(new string[0]), "http://db.test/").IsPhishingDetected());
            });
            // With the variable restored, the same ap_error subject is checked normally.
            Assert.True(_harness.CheckMail(parameters, "http://db.test/").IsPhishingDetected());
        }

        [Fact]
        public void ContainerBuildsTheInfrastructureFromItsFolders()
        {
            // The bases factory's "store/.." is resolved, and the expansion is logged with the
            // resolved path.
            Assert.Equal(Path.Combine(_harness.Folder, "bases"), _harness.Container.AntiphishingBasesFolder());
            Assert.Contains("Expanded %Bases% to '" + Path.Combine(_harness.Folder, "bases") + "'", _harness.Log.ToString());
            Assert.True(Directory.Exists(Path.Combine(_harness.Folder, "queue")));
            // Repeated calls give the same facade and normalizer, so every checker in the harness
            // shares them.
            Assert.Same(_harness.Container.InfrastructureFacade(), _harness.Container.InfrastructureFacade());
            Assert.Same(_harness.Container.UrlNormalizer(), _harness.Container.UrlNormalizer());
        }
    }
}
