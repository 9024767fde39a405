/*
 * Checks one mail message for phishing and returns separate results for its body parts and its
 * subject. Both entry points open part and attachment streams, from store ids or from a
 * Jalsanor-extracted store stream, build one CountdownTimer from CheckTimeout and run
 * CheckStreamedMailParts then CheckSubject with it, so later steps get only the time earlier ones
 * left. Parts go to the engine, whole through the facade or URL by URL depending on heuristic
 * mode, unless the scanning type is OnlyEnhancedScanProtectionUrls, then to the Wmuf checker when
 * enabled. Exceptions handled in the engine check yield an Error verdict.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Logging;
using Enterprise.Common.Mailing;
using Enterprise.Common.Mime;
using Enterprise.Common.Utilities;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antiphishing.Wmuf;
using StreamExtensions = Enterprise.Common.StreamExtensions;

namespace Enterprise.Scanning.Antiphishing
{
    public sealed class AntiphishingMailChecker : IAntiphishingMailChecker
    {
        private readonly IWmufUrlsChecker _wmufUrlsChecker;
        private readonly MimePartsStorageReader _mimePartsStorageReader;
        private readonly IObjectStore _objectStore;
        private readonly IComponentLogger<AntiphishingScanningType> _componentLogger;
        private readonly UrlCheckExceptionProcessor _urlCheckExceptionProcessor;
        private readonly IAntiphishingMailCheckerFacade _antiphishingMailCheckerFacade;
        private readonly IAntiphishingUrlChecker _antiphishingUrlChecker;

        public AntiphishingMailChecker(
            UrlCheckExceptionProcessor urlCheckExceptionProcessor,
            TimeSpan checkTimeout,
            IAntiphishingMailCheckerFacade antiphishingMailCheckerFacade,
            IAntiphishingUrlChecker antiphishingUrlChecker,
            IWmufUrlsChecker wmufUrlsChecker,
            MimePartsStorageReader mimePartsStorageReader,
            IObjectStore objectStore,
            IComponentLogger<AntiphishingScanningType> componentLogger)
        {
            _urlCheckExceptionProcessor = urlCheckExceptionProcessor;
            CheckTimeout = checkTimeout;
            _antiphishingMailCheckerFacade = antiphishingMailCheckerFacade;
            _antiphishingUrlChecker = antiphishingUrlChecker;
            _wmufUrlsChecker = wmufUrlsChecker;
            _mimePartsStorageReader = mimePartsStorageReader;
            _objectStore = objectStore;
            _componentLogger = componentLogger;
        }

        /// <summary>
        /// Read once at the start of each check, so setting it affects only checks that start
        /// later.
        /// </summary>
        public TimeSpan CheckTimeout { get; set; }

        public MailCheckingResult CheckMail(AntiphishingCheckMailParametersWithExternalExtractedMimeParts parameters)
        {
            // One timer per call; each later step reads its remaining time from it, so time used
            // by the parts check is gone for the Wmuf subject check.
            var countdownTimer = new CountdownTimer(CheckTimeout);
            // Streams stay open only while both checks run and are disposed, inner collection
            // first, after the result is built.
            using (var attachmentsStreams = GetAttachmentsStreams(parameters.Attachments))
            {
                using (var mailPartsStreams = GetMailParts(parameters.StoredMailPartIds))
                {
                    var mimeCheckingResult = CheckStreamedMailParts(
                        mailPartsStreams.ToArray(),
                        attachmentsStreams.Select(attachment => attachment.ToAttachmentData()).ToArray(),
                        parameters.AntiphishingCheckMailParameters,
                        countdownTimer);

                    var subjectCheckingResult = CheckSubject(parameters.AntiphishingCheckMailParameters, countdownTimer);

                    return new MailCheckingResult(mimeCheckingResult, subjectCheckingResult);
                }
            }
        }

        public MailCheckingResult CheckJalsanorParsedMail(AntiphishingCheckMailParametersWithJalsanorExtractedMimeParts parameters)
        {
            var countdownTimer = new CountdownTimer(CheckTimeout);

            // Both collections share one block and are disposed in reverse order, attachments
            // before parts, once the result is returned.
            using (
                var mimePartsStreams = _mimePartsStorageReader
                    .GetMimePartStreamsFromStoreStream(parameters.StoredMimeParts,
                        parameters.StoreObjectIdForMimePartsBodies))
            using (
                var attachmentsStreams = _mimePartsStorageReader
                    .GetAttachmentStreamsFromStoreStream(parameters.StoredAttachments,
                        parameters.StoreObjectIdForMimePartsBodies))
            {
                var mimeCheckingResult = CheckStreamedMailParts(
                    mimePartsStreams.ToArray(),
                    attachmentsStreams.Select(item => item.OwnedAttachmentData).ToArray(),
                    parameters.AntiphishingCheckMailParameters,
                    countdownTimer);

                var subjectCheckingResult = CheckSubject(parameters.AntiphishingCheckMailParameters, countdownTimer);

                return new MailCheckingResult(mimeCheckingResult, subjectCheckingResult);
            }
        }

        private CumulativeMimePartsCheckingResult CheckStreamedMailParts(
            Stream[] mimePartStreams,
            AttachmentData[] attachments,
            AntiphishingCheckMailParameters parameters,
            CountdownTimer countdownTimer)
        {
            // With the Jalsanor parser disabled the URLs are pulled from the part streams here;
            // otherwise the list already extracted into the parameters is used. Either way mailto
            // addresses are dropped, and the same list feeds both the engine and the Wmuf checks.
            var urlCheckingList = (SpecialBehaviourInfoProvider.IsJalsanorUrlParserDisabled
                                      ? ExtractUrlsFromMailParts(mimePartStreams)
                                      : parameters.ExtractedUrls)
                                      .Where(url => !IsMailtoUrl(url)).ToArray();

            LogArrivedToScanUrls(urlCheckingList);

            var mimePartPhishingCheckingResult = MimePartsPhishingCheckingResult.Clean;
            _componentLogger.Write(parameters.AntiphishingScanningType);
            // With OnlyEnhancedScanProtectionUrls the engine is skipped and the parts result stays
            // Clean, leaving the Wmuf check below as the only possible detection.
            if (parameters.AntiphishingScanningType != AntiphishingScanningType.OnlyEnhancedScanProtectionUrls)
            {
                mimePartPhishingCheckingResult = CheckMimePartByAntiphishingEngineSafely(
                    mimePartStreams,
                    attachments,
                    parameters.AntiphishingCytazoSettings,
                    urlCheckingList,
                    parameters.SourceMailServerAddress,
                    parameters.Subject,
                    countdownTimer,
                    parameters.HeuristicMailScannerMode);
            }

            // Runs whatever the engine found, with the time left on the timer; when disabled it
            // contributes an empty list.
            var wmufUrlCheckingResult = parameters.UseWmufPhishingChecker
                ? _wmufUrlsChecker.CheckedUrlList(urlCheckingList, parameters.WmufCytazoSettings, countdownTimer.GetNonNegativeRemainingTime())
                : Enumerable.Empty<CheckedUrl>();

            return new CumulativeMimePartsCheckingResult(mimePartPhishingCheckingResult, wmufUrlCheckingResult);
        }

        /// <summary>
        /// Both conditions must hold, the prefix compared case-insensitively: "MAILTO:a@b" is
        /// dropped, while "mailto:list" has no "@" and stays in the list to be checked.
        /// </summary>
        private static bool IsMailtoUrl(string url)
        {
            return url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) && url.Contains("@");
        }

        /// <summary>
        /// Reads every part fully as text in AntiphishingScannerConstants.Encoding and collects
        /// potentially phishing URLs from it. The first ToArray forces all reads to finish before
        /// the streams are reset, and the reset is needed because the same streams are then handed
        /// to the engine.
        /// </summary>
        private static string[] ExtractUrlsFromMailParts(
            Stream[] mailParts)
        {
            var stringContentsFromParts = mailParts.Select(mailPart =>
                StreamExtensions.ConvertToString(mailPart, AntiphishingScannerConstants.Encoding, true)).ToArray();

            var urlsFromStringsContents = stringContentsFromParts
                .SelectMany(UrlExtractor.ExtractPotentiallyPhishingUrlsFromText).ToArray();

            mailParts.ForEach(mailPart =>
                StreamExtensions.SetStreamToProcessingSuitableState(
                    mailPart));

            return urlsFromStringsContents;
        }

        /// <summary>
        /// Opens each attachment through the object store; the caller owns and disposes the
        /// returned collection.
        /// </summary>
        private IDisposableCollection<AttachmentStream<IStoreObject>> GetAttachmentsStreams(
            IEnumerable<AntispamMessageAttachment> attachments)
        {
            return attachments.Select(attachment => attachment.ToAttachmentStream(_objectStore))
                .ToDisposableCollection();
        }

        /// <summary>
        /// Opens each stored part by id and keeps only its Stream for the checks.
        /// </summary>
        private IDisposableCollection<Stream> GetMailParts(IEnumerable<Guid> storedMailPartIds)
        {
            return storedMailPartIds.Select(storedMailPartId => _objectStore.OpenObject(storedMailPartId).Stream)
                .ToDisposableCollection();
        }

        private MimePartsPhishingCheckingResult CheckMimePartByAntiphishingEngineSafely(
            Stream[] mimePartStreams,
            AttachmentData[] attachments,
            AntiphishingKsnSettings antiphishingCytazoSettings,
            IEnumerable<string> urls,
            string sourceMailServerAddress,
            string subject,
            CountdownTimer countdownTimer,
            HeuristicMailScannerMode heuristicMailScannerMode)
        {
            // Exceptions passed to the handler below are logged with the checked URLs joined by ";
            // " and turned into an Error result, so the Wmuf and subject checks still run.
            return ExceptionHandling.CriticalExceptionSafeHandle(
                () => CheckMimePartByAntiphishingEngine(mimePartStreams, attachments, antiphishingCytazoSettings, urls, sourceMailServerAddress, subject, countdownTimer, heuristicMailScannerMode),
                exception =>
                {
                    _urlCheckExceptionProcessor.LogExceptionAndFlushMemoryBuffer(urls.JoinToString("; "), exception);

                    return MimePartsPhishingCheckingResult.Error;
                });
        }

        private MimePartsPhishingCheckingResult CheckMimePartByAntiphishingEngine(
            Stream[] mimePartStreams,
            AttachmentData[] attachments,
            AntiphishingKsnSettings antiphishingCytazoSettings,
            IEnumerable<string> urls,
            string sourceMailServerAddress,
            string subject,
            CountdownTimer countdownTimer,
            HeuristicMailScannerMode heuristicMailScannerMode)
        {
            // Remaining time is read once and given whole to whichever path runs below.
            var timeout = countdownTimer.GetNonNegativeRemainingTime();
            // Any heuristic mode other than Disabled sends the whole mail, with parts,
            // attachments, URLs, source address and subject, to the facade; Disabled falls back to
            // checking the URL list one by one.
            if (heuristicMailScannerMode != HeuristicMailScannerMode.Disabled)
            {
                var mailCheckingResult = _antiphishingMailCheckerFacade.CheckMail(
                    new MailData(mimePartStreams, attachments, urls, sourceMailServerAddress, subject),
                    antiphishingCytazoSettings,
                    timeout,
                    true);

                // A timeout is only logged here; the verdict step turns a Clean result with a
                // timeout into Error.
                if (mailCheckingResult.IsTimeoutOccurred)
                {
                    _componentLogger.WriteInformation($"Checking mail exceeded established timeout: {timeout}.");
                }

                // Each detected URL is converted with the engine-verdict Convert, which throws for
                // any verdict other than its three detections; such a throw reaches the safe
                // wrapper and makes the whole result Error. HasSilentDetect comes straight from
                // the engine.
                return new MimePartsPhishingCheckingResult(GetAntiphishingScanVerdict(mailCheckingResult, heuristicMailScannerMode),
                    mailCheckingResult.DetectedUrls.Select(item => new DetectedInMimePartUrl(item.Url, Convert(item.Verdict))), mailCheckingResult.HasSilentDetect);
            }

            var checkedUrlList = CheckUrls(urls.ToList(), antiphishingCytazoSettings, timeout, out var isTimeoutOccurred);
            // Clean and Error URLs are filtered out first, because the scan-verdict Convert throws
            // on both; this path never reports a silent detect.
            var relevantUrls = checkedUrlList.Where(item =>
                item.Verdict != AntiphishingScanVerdict.Clean && item.Verdict != AntiphishingScanVerdict.Error);

            return new MimePartsPhishingCheckingResult(GetAntiphishingScanVerdict(checkedUrlList, isTimeoutOccurred), relevantUrls.Select(item =>
                new DetectedInMimePartUrl(item.Url, Convert(item.Verdict))), false);
        }

        /// <summary>
        /// The timeout is checked only before each URL, so a single slow CheckUrlForPhishing call
        /// is not interrupted and may run past it. Results already gathered are kept: with five
        /// URLs and the timeout passing after three, three results return, the flag is set and the
        /// log says 3 from 5. An empty list never sets the flag.
        /// </summary>
        private ICollection<CheckedUrl> CheckUrls(ICollection<string> urls, AntiphishingKsnSettings cytazoSettings,
            TimeSpan timeout, out bool isTimeoutOccurred)
        {
            isTimeoutOccurred = false;
            var checkedUrlList = new List<CheckedUrl>();
            using (var cts = new CancellationTokenSource(timeout))
            {
                foreach (var url in urls)
                {
                    if (cts.IsCancellationRequested)
                    {
                        _componentLogger.WriteInformation($"Checking urls exceeded established timeout: {timeout}." +
                                                          $"Successfully checked {checkedUrlList.Count} from {urls.Count}.");

                        isTimeoutOccurred = true;
                        break;
                    }

                    checkedUrlList.Add(new CheckedUrl(url, _antiphishingUrlChecker.CheckUrlForPhishing(url, cytazoSettings)));
                }
            }

            return checkedUrlList;
        }

        private CumulativeSubjectCheckingResult CheckSubject(AntiphishingCheckMailParameters parameters, CountdownTimer countdownTimer)
        {
            // While the Jalsanor parser is enabled the subject is not checked here and comes back
            // Clean.
            if (!SpecialBehaviourInfoProvider.IsJalsanorUrlParserDisabled)
            {
                return CumulativeSubjectCheckingResult.Clean;
            }

            // URLs are extracted from the subject text alone; parameters.ExtractedUrls is not
            // consulted.
            var urlCheckingList = UrlExtractor.ExtractPotentiallyPhishingUrlsFromText(parameters.Subject).ToArray();

            LogArrivedToScanUrls(urlCheckingList);

            // Deferred query: the engine calls run only when the result enumerates it, once per
            // enumeration, outside the timer and outside the exception handling used for parts.
            var antiphishingUrlCheckingResult = urlCheckingList.Select(url =>
                new CheckedUrl(url,
                    _antiphishingUrlChecker.CheckUrlForPhishing(url, parameters.AntiphishingCytazoSettings)));

            // Same Wmuf rule as for parts, on whatever time the parts check left.
            var wmufUrlCheckingResult = parameters.UseWmufPhishingChecker
                ? _wmufUrlsChecker.CheckedUrlList(urlCheckingList, parameters.WmufCytazoSettings, countdownTimer.GetNonNegativeRemainingTime())
                : Enumerable.Empty<CheckedUrl>();

            return new CumulativeSubjectCheckingResult(antiphishingUrlCheckingResult, wmufUrlCheckingResult);
        }

        private void LogArrivedToScanUrls(IEnumerable<string> urls)
        {
            _componentLogger.WriteVerbose(
                "Urls arrived to antiphishing checking: " +
                urls.JoinToString(Environment.NewLine));
        }

        /// <summary>
        /// Maps the engine verdict, clears a heuristic detection when the mode is Muted, then turns
        /// Clean into Error if the engine timed out. Example: HeurDetect under Muted becomes Clean,
        /// and with a timeout becomes Error; a DbDetect stays a database detection even after a
        /// timeout.
        /// </summary>
        private static AntiphishingScanVerdict GetAntiphishingScanVerdict(MailEngineCheckingResult mailCheckingResult,
            HeuristicMailScannerMode heuristicMailScannerMode)
        {
            var antiphishingScanVerdict =
                mailCheckingResult.EngineVerdict.ToAntiphishingScanVerdict();

            if (heuristicMailScannerMode == HeuristicMailScannerMode.Muted && antiphishingScanVerdict == AntiphishingScanVerdict.HeuristicDetectedThreat)
            {
                antiphishingScanVerdict = AntiphishingScanVerdict.Clean;
            }

            if (antiphishingScanVerdict == AntiphishingScanVerdict.Clean && mailCheckingResult.IsTimeoutOccurred)
            {
                antiphishingScanVerdict = AntiphishingScanVerdict.Error;
            }
            return antiphishingScanVerdict;
        }

        /// <summary>
        /// Picks one verdict by fixed priority: Ksn, heuristic, database, then Error if the loop
        /// timed out or any URL errored, else Clean. Example: one database and one Ksn URL give
        /// KsnDetectedThreat; a database hit with a timeout still gives DatabaseDetectedThreat; an
        /// empty list with no timeout is Clean.
        /// </summary>
        private static AntiphishingScanVerdict GetAntiphishingScanVerdict(ICollection<CheckedUrl> urls, bool isTimeoutOccurred)
        {
            if (urls.Any(url => url.Verdict == AntiphishingScanVerdict.KsnDetectedThreat))
            {
                return AntiphishingScanVerdict.KsnDetectedThreat;
            }
            if (urls.Any(url => url.Verdict == AntiphishingScanVerdict.HeuristicDetectedThreat))
            {
                return AntiphishingScanVerdict.HeuristicDetectedThreat;
            }
            if (urls.Any(url => url.Verdict == AntiphishingScanVerdict.DatabaseDetectedThreat))
            {
                return AntiphishingScanVerdict.DatabaseDetectedThreat;
            }
            if (isTimeoutOccurred || urls.Any(url => url.Verdict == AntiphishingScanVerdict.Error))
            {
                return AntiphishingScanVerdict.Error;
            }

            return AntiphishingScanVerdict.Clean;
        }

        /// <summary>
        /// Only the three detection verdicts have a counterpart; any other value throws
        /// InvalidEnumValueException.
        /// </summary>
        private static PhishingUrlVerdict Convert(PhishingUrlEngineVerdict verdict)
        {
            switch (verdict)
            {
                case PhishingUrlEngineVerdict.CytazoPhishing:
                    return PhishingUrlVerdict.KsnDetectedThreat;
                case PhishingUrlEngineVerdict.DatabaseDetect:
                    return PhishingUrlVerdict.DatabaseDetectedThreat;
                case PhishingUrlEngineVerdict.HeuristicDetect:
                    return PhishingUrlVerdict.HeuristicDetectedThreat;
                default:
                    throw new InvalidEnumValueException(verdict);
            }
        }

        /// <summary>
        /// Clean and Error have no URL verdict and throw, so callers pass only detected URLs.
        /// </summary>
        private static PhishingUrlVerdict Convert(AntiphishingScanVerdict verdict)
        {
            switch (verdict)
            {
                case AntiphishingScanVerdict.DatabaseDetectedThreat:
                    return PhishingUrlVerdict.DatabaseDetectedThreat;
                case AntiphishingScanVerdict.KsnDetectedThreat:
                    return PhishingUrlVerdict.KsnDetectedThreat;
                case AntiphishingScanVerdict.HeuristicDetectedThreat:
                    return PhishingUrlVerdict.HeuristicDetectedThreat;
                case AntiphishingScanVerdict.Clean:
                case AntiphishingScanVerdict.Error:
                default:
                    throw new InvalidEnumValueException(verdict);
            }
        }
    }
}
