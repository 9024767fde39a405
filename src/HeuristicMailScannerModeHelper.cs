/*
 * Chooses the heuristic mail scanner mode from DmarcAF header lines.
 */
using System;
using System.Linq;

namespace Enterprise.Scanning.Antiphishing
{
    public static class HeuristicMailScannerModeHelper
    {
        /// <summary>
        /// Headers must match exactly. "passed" wins if both lines appear, and if neither appears
        /// the mode is Muted.
        /// </summary>
        public static HeuristicMailScannerMode GetHeuristicMailScannerMode(string[] headers)
        {
            if (headers.Contains("DmarcAF: passed"))
                return HeuristicMailScannerMode.Disabled;

            if (headers.Contains("DmarcAF: failed"))
                return HeuristicMailScannerMode.Enabled;

            return HeuristicMailScannerMode.Muted;
        }
    }
}
