/*
 * Checks a single URL for phishing. URLs that cannot be normalized are logged and reported Clean
 * without reaching the facade; all other URLs go to the facade, and its result is converted to a
 * scan verdict. Exceptions caught by ExceptionHandling.CriticalExceptionSafeHandle are handed with
 * the URL to the exception processor and turned into an Error verdict.
 */
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Logging;

namespace Enterprise.Scanning.Antiphishing
{
    public class AntiphishingUrlChecker : IAntiphishingUrlChecker
    {
        private readonly IAntiphishingUrlCheckerFacade _antiphishingUrlCheckerFacade;
        private readonly ISupportInformationLogger _supportInformationLogger;
        private readonly IUrlNormalizer _urlNormalizer;
        private readonly UrlCheckExceptionProcessor _urlCheckExceptionProcessor;

        public AntiphishingUrlChecker(UrlCheckExceptionProcessor urlCheckExceptionProcessor,
            IAntiphishingUrlCheckerFacade antiphishingUrlCheckerFacade, ISupportInformationLogger supportInformationLogger,
            IUrlNormalizer urlNormalizer)
        {
            _urlCheckExceptionProcessor = urlCheckExceptionProcessor;
            _antiphishingUrlCheckerFacade = antiphishingUrlCheckerFacade;
            _supportInformationLogger = supportInformationLogger;
            _urlNormalizer = urlNormalizer;
        }

        /// <summary>
        /// An Error result is what MailCheckingResultExtensions counts as a checking failure and
        /// maps to SuspiciousLinks.
        /// </summary>
        public AntiphishingScanVerdict CheckUrlForPhishing(string url, AntiphishingKsnSettings ksnSettings)
        {
            return ExceptionHandling.CriticalExceptionSafeHandle(() => CheckUrlIfItIsNormal(url, ksnSettings),
                exception =>
                {
                    _urlCheckExceptionProcessor.ProcessException(url, exception);
                    return AntiphishingScanVerdict.Error;
                });
        }

        private AntiphishingScanVerdict CheckUrlIfItIsNormal(string url, AntiphishingKsnSettings ksnSettings)
        {
            // The result is Clean rather than Error, so a URL that cannot be normalized never
            // marks the mail as failed or detected.
            if (!_urlNormalizer.IsUrlNormalizable(url))
            {
                _supportInformationLogger.Log("Url '" + url + "' is not well formed. It won't be checked by Antiphishing");
                return AntiphishingScanVerdict.Clean;
            }
            return _antiphishingUrlCheckerFacade.CheckUrl(url, ksnSettings).ToAntiphishingScanVerdict();
        }
    }
}
