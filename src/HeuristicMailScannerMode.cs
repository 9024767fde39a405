/*
 * Three modes for the heuristic mail scanner: enabled, disabled or muted.
 */
namespace Enterprise.Scanning.Antiphishing
{
    public enum HeuristicMailScannerMode
    {
        Enabled,
        Disabled,
        Muted
    }
}
