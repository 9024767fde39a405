/*
 * Base for WMUF URL checkers, turning one URL into a scan verdict through CheckUrlForWmufSafely.
 * URLs the normalizer cannot handle are skipped and reported as Clean. Other URLs go to the WMUF
 * facade, and its engine verdict is mapped through ToAntiphishingScanVerdict. Exceptions passed to
 * the handler by CriticalExceptionSafeHandle go to the UrlCheckExceptionProcessor and come back as
 * Error. Derived classes log through ComponentLogger.
 */
using System;
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Logging;

namespace Enterprise.Scanning.Antiphishing
{
    public abstract class WmufCheckerBase
    {
        private readonly UrlCheckExceptionProcessor _urlCheckExceptionProcessor;
        private readonly IWmufUrlCheckerFacade _wmufUrlCheckerFacade;
        private readonly IUrlNormalizer _urlNormalizer;

        protected WmufCheckerBase(UrlCheckExceptionProcessor urlCheckExceptionProcessor,
                                  IWmufUrlCheckerFacade wmufUrlCheckerFacade,
                                  IComponentLogger componentLogger,
                                  IUrlNormalizer urlNormalizer)
        {
            _urlCheckExceptionProcessor = urlCheckExceptionProcessor;
            _wmufUrlCheckerFacade = wmufUrlCheckerFacade;
            _urlNormalizer = urlNormalizer;
            ComponentLogger = componentLogger;
        }

        protected IComponentLogger ComponentLogger { get; private set; }

        protected AntiphishingScanVerdict CheckUrlForWmufSafely(string url, WmufKsnSettings ksnSettings)
        {
            // Malformed URLs count as Clean, not Error, so they add neither a threat nor a failure
            // verdict.
            if (!_urlNormalizer.IsUrlNormalizable(url))
            {
                ComponentLogger.WriteVerbose("Url '" + url + "' is not well formed. It won't be checked by WMUF");
                return AntiphishingScanVerdict.Clean;
            }

            // Both the facade call and the verdict mapping run inside the guarded lambda.
            return ExceptionHandling.CriticalExceptionSafeHandle(() => _wmufUrlCheckerFacade.CheckUrl(url, ksnSettings).ToAntiphishingScanVerdict(),
                                                                 (exception) => HandleWmufScanningException(url, exception));
        }

        private AntiphishingScanVerdict HandleWmufScanningException(string url, Exception exception)
        {
            _urlCheckExceptionProcessor.ProcessException(url, exception);
            // After logging, callers get an Error verdict instead of an exception.
            return AntiphishingScanVerdict.Error;
        }
    }
}
