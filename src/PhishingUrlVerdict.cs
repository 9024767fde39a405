/*
 * Threat verdicts for a URL, one for each detection source, with no clean case.
 */
namespace Enterprise.Scanning.Antiphishing
{
    public enum PhishingUrlVerdict
    {
        DatabaseDetectedThreat,
        HeuristicDetectedThreat,
        KsnDetectedThreat
    }
}
