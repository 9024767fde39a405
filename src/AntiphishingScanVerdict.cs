/*
 * Scan outcome: clean, a threat from one of three detection sources, or an error.
 */
namespace Enterprise.Scanning.Antiphishing
{
    public enum AntiphishingScanVerdict
    {
        Clean,
        DatabaseDetectedThreat,
        KsnDetectedThreat,
        HeuristicDetectedThreat,
        Error
    }
}
