/*
 * Kinds of antiphishing scanning that can be selected, including none.
 */
namespace Enterprise.Scanning.Antiphishing
{
    public enum AntiphishingScanningType
    {
        None,
        Deterministic,
        Heuristic,
        OnlyEnhancedScanProtectionUrls
    }
}
