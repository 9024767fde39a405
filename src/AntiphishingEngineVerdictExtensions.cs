/*
 * Turns engine verdicts into scan verdicts through a one-to-one table built once in the static
 * constructor, which the runtime runs before ToAntiphishingScanVerdict is first used.
 */
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Common.Helpers;

namespace Enterprise.Scanning.Antiphishing
{
    public static class AntiphishingEngineVerdictExtensions
    {
        private static readonly OneToOneMapper<AntiphishingEngineVerdict, AntiphishingScanVerdict> EngineVerdictToScanVerdict;

        public static AntiphishingScanVerdict ToAntiphishingScanVerdict(this AntiphishingEngineVerdict engineVerdict)
        {
            return EngineVerdictToScanVerdict.Map(engineVerdict);
        }

        static AntiphishingEngineVerdictExtensions()
        {
            var mapper = new OneToOneMapper<AntiphishingEngineVerdict, AntiphishingScanVerdict>();

            mapper.Add(AntiphishingEngineVerdict.Clean, AntiphishingScanVerdict.Clean);
            // The engine's plain Phishing verdict is reported as a Ksn detection; the other three
            // pairs keep matching names.
            mapper.Add(AntiphishingEngineVerdict.Phishing, AntiphishingScanVerdict.KsnDetectedThreat);
            mapper.Add(AntiphishingEngineVerdict.DbDetect, AntiphishingScanVerdict.DatabaseDetectedThreat);
            mapper.Add(AntiphishingEngineVerdict.HeurDetect, AntiphishingScanVerdict.HeuristicDetectedThreat);

            // Assigned only after all pairs are added, so the readonly field never holds a partly
            // filled table.
            EngineVerdictToScanVerdict = mapper;
        }
    }
}
