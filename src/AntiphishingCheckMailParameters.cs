/*
 * Immutable, serializable set of inputs for one antiphishing mail check: subject, already
 * extracted URLs, source server address, settings for the antiphishing engine and for the Wmuf
 * checker, scanning type, heuristic mode and whether the Wmuf checker runs. Every value is set
 * once by the constructor and read through getter-only properties.
 */
using System;
using Enterprise.Antiphishing.Interfaces;

namespace Enterprise.Scanning.Antiphishing
{
    [Serializable]
    public class AntiphishingCheckMailParameters
    {
        /// <summary>
        /// Stores the arguments as given, with no null checks or copies; the URL array is kept by
        /// reference, so a caller that changes it afterwards changes what the check sees.
        /// </summary>
        public AntiphishingCheckMailParameters(string subject, string[] extractedUrls, string sourceMailServerAddress,
            AntiphishingKsnSettings antiphishingCytazoSettings, WmufKsnSettings wmufCytazoSettings,
            AntiphishingScanningType antiphishingScanningType, HeuristicMailScannerMode heuristicMailScannerMode, bool useWmufPhishingChecker)
        {
            Subject = subject;
            ExtractedUrls = extractedUrls;
            SourceMailServerAddress = sourceMailServerAddress;
            AntiphishingCytazoSettings = antiphishingCytazoSettings;
            WmufCytazoSettings = wmufCytazoSettings;
            AntiphishingScanningType = antiphishingScanningType;
            HeuristicMailScannerMode = heuristicMailScannerMode;
            UseWmufPhishingChecker = useWmufPhishingChecker;
        }

        public string Subject { get; }

        public string[] ExtractedUrls { get; }

        public string SourceMailServerAddress { get; }

        public AntiphishingKsnSettings AntiphishingCytazoSettings { get; }

        public WmufKsnSettings WmufCytazoSettings { get; }

        public AntiphishingScanningType AntiphishingScanningType { get; }

        public HeuristicMailScannerMode HeuristicMailScannerMode { get; }

        public bool UseWmufPhishingChecker { get; }

        public override string ToString()
        {
            // Each value is formatted by its own ToString, so ExtractedUrls prints as the array
            // object rather than its elements; HeuristicMailScannerMode is written last.
            return
                $"{nameof(Subject)}: {Subject}, {nameof(ExtractedUrls)}: {ExtractedUrls}, {nameof(SourceMailServerAddress)}: " +
                $"{SourceMailServerAddress}, {nameof(AntiphishingCytazoSettings)}: {AntiphishingCytazoSettings}, {nameof(WmufCytazoSettings)}: " +
                $"{WmufCytazoSettings}, {nameof(AntiphishingScanningType)}: {AntiphishingScanningType}, {nameof(UseWmufPhishingChecker)}: " +
                $"{UseWmufPhishingChecker}, {nameof(HeuristicMailScannerMode)}: {HeuristicMailScannerMode}";
        }
    }
}
