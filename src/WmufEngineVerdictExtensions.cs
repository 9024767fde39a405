/*
 * Converts WMUF engine verdicts to scan verdicts through a one-to-one mapper built once in the
 * static constructor. The mapper holds exactly three pairs: Safe to Clean, Phishing to
 * KsnDetectedThreat, and Fraud to DatabaseDetectedThreat.
 */
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Helpers;

namespace Enterprise.Scanning.Antiphishing
{
    public static class WmufEngineVerdictExtensions
    {
        /// <summary>
        /// Filled by the static constructor, which the runtime runs before the first call to
        /// ToAntiphishingScanVerdict.
        /// </summary>
        private static readonly OneToOneMapper<WmufEngineVerdict, AntiphishingScanVerdict> EngineVerdictToScanVerdict;

        public static AntiphishingScanVerdict ToAntiphishingScanVerdict(this WmufEngineVerdict engineVerdict)
        {
            return EngineVerdictToScanVerdict.Map(engineVerdict);
        }

        static WmufEngineVerdictExtensions()
        {
            var mapper = new OneToOneMapper<WmufEngineVerdict, AntiphishingScanVerdict>();
            mapper.Add(WmufEngineVerdict.Safe, AntiphishingScanVerdict.Clean);
            // Through PhishingVerdictHelper, a Phishing verdict appears as wmuf-detect-cloud and a
            // Fraud verdict as wmuf-detect-local.
            mapper.Add(WmufEngineVerdict.Phishing, AntiphishingScanVerdict.KsnDetectedThreat);
            mapper.Add(WmufEngineVerdict.Fraud, AntiphishingScanVerdict.DatabaseDetectedThreat);

            EngineVerdictToScanVerdict = mapper;
        }
    }
}
