/*
 * Checks a list of URLs against one shared time budget, pairing each URL with the verdict from the
 * base class's WMUF check and logging threat verdicts. URLs left when the budget runs out are
 * dropped, so the result can be shorter than the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Logging;

namespace Enterprise.Scanning.Antiphishing.Wmuf
{
    public sealed class WmufUrlsChecker : WmufCheckerBase, IWmufUrlsChecker
    {
        public WmufUrlsChecker(
            UrlCheckExceptionProcessor urlCheckExceptionProcessor,
            IWmufUrlCheckerFacade wmufUrlCheckerFacade,
            IComponentLogger componentLogger,
            IUrlNormalizer urlNormalizer
            ) : base(urlCheckExceptionProcessor, wmufUrlCheckerFacade, componentLogger, urlNormalizer)
        {
        }

        public IEnumerable<CheckedUrl> CheckedUrlList(IEnumerable<string> urlList, WmufKsnSettings ksnSettings, TimeSpan checkTimeout)
        {
            // One countdown covers the whole list, not each URL.
            var timer = new CountdownTimer(checkTimeout);

            // ToArray runs the checks now, while the timer is live; lazy enumeration would start
            // them later. The timer is tested before each URL, and a check already started runs to
            // the end, so the total can exceed checkTimeout.
            return
                urlList
                    .TakeWhile(url => !timer.IsElapsed)
                    .Select(url => new CheckedUrl(url, CheckUrlSafely(url, ksnSettings)))
                    .ToArray();
        }

        private AntiphishingScanVerdict CheckUrlSafely(string url, WmufKsnSettings ksnSettings)
        {
            var scanVerdict = CheckUrlForWmufSafely(url, ksnSettings);
            LogIfThreatFound(url, scanVerdict);

            return scanVerdict;
        }

        private void LogIfThreatFound(string url, AntiphishingScanVerdict scanVerdict)
        {
            // Clean and Error verdicts are not logged; only the remaining verdicts count as
            // threats.
            if ((scanVerdict == AntiphishingScanVerdict.Clean) ||
                (scanVerdict == AntiphishingScanVerdict.Error))
            {
                return;
            }

            ComponentLogger.WriteInformation(string.Format("Wmuf engine detected threat url {0}. Verdict: {1}", url, scanVerdict));
        }
    }
}
