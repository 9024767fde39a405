/*
 * Contract for checking one URL for phishing with KSN settings, returning a scan verdict.
 */
using Enterprise.Antiphishing.Interfaces;

namespace Enterprise.Scanning.Antiphishing
{
    public interface IAntiphishingUrlChecker
    {
        AntiphishingScanVerdict CheckUrlForPhishing(string url, AntiphishingKsnSettings ksnSettings);
    }
}
