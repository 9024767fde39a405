// Stands in for the phishing engine (Enterprise.Antiphishing.Interop) for this project: the engine
// itself is not here. Its verdicts come from two URL lists in the bases folder, antiphishing_urls.txt
// and wmuf_urls.txt, one "<url> <verdict>" a line, the verdict being an engine verdict name or a hex
// engine error code such as 0x80000040.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Enterprise.Common;
using Enterprise.AI.Interfaces;
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Common.EkaCache;
using Enterprise.Common.Ksn;
using Enterprise.Eka.Interfaces;

namespace Enterprise.Antiphishing.Interop
{
    public sealed class InfrastructureConfig
    {
        public string ModuleCacheFolder { get; set; }
        public string BasesFolder { get; set; }
    }

    public sealed class InfrastructureConfigHolder
    {
        public InfrastructureConfigHolder(string productFolder, string settingsPath, string storagePath, string[] modules, bool loadModules)
        {
        }

        public InfrastructureConfig InfrastructureConfig { get; } = new InfrastructureConfig();
    }

    public sealed class AntiphishingInfrastructure
    {
        /// <summary>
        /// Finds the bases folder by expanding "%Bases%" through the environment and reads both URL lists.
        /// </summary>
        public AntiphishingInfrastructure(IEkaTracer tracer, InfrastructureConfig config, IEkaEnvironment environment, IObjectsCache objectsCache,
            KsnStateChangeHandler ksnStateChangeHandler, IKsnStatisticsPermissionChecker ksnStatisticsPermissionChecker)
        {
            if (!environment.ExpandEnvironmentVariable("%Bases%", out var basesFolder))
            {
                throw new InvalidOperationException("The environment does not know the bases folder.");
            }
            AntiphishingUrls = new UrlVerdictList<AntiphishingEngineVerdict>(Path.Combine(basesFolder, "antiphishing_urls.txt"));
            WmufUrls = new UrlVerdictList<WmufEngineVerdict>(Path.Combine(basesFolder, "wmuf_urls.txt"));
        }

        internal UrlVerdictList<AntiphishingEngineVerdict> AntiphishingUrls { get; }
        internal UrlVerdictList<WmufEngineVerdict> WmufUrls { get; }
    }

    /// <summary>
    /// One bases list; a missing file is an empty list.
    /// </summary>
    internal sealed class UrlVerdictList<TVerdict> where TVerdict : struct, Enum
    {
        private readonly Dictionary<string, string> _verdicts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public UrlVerdictList(string path)
        {
            var lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
            foreach (var fields in lines.Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(fields => fields.Length > 0))
            {
                if (fields.Length != 2 || !(IsErrorCode(fields[1]) || Enum.IsDefined(typeof(TVerdict), fields[1])))
                {
                    throw new InvalidDataException($"{path}: '{string.Join(" ", fields)}' is not '<url> <verdict>'.");
                }
                _verdicts[fields[0]] = fields[1];
            }
        }

        public IEnumerable<string> Urls => _verdicts.Keys;

        /// <summary>
        /// The listed verdict, unlisted for a URL not in the list; a URL listed with an error code throws.
        /// </summary>
        public TVerdict Check(string url, TVerdict unlisted)
        {
            if (!_verdicts.TryGetValue(url, out var verdict))
            {
                return unlisted;
            }
            if (IsErrorCode(verdict))
            {
                throw new EkaException(Convert.ToUInt32(verdict, 16), "The engine failed to check " + url);
            }
            return Enum.Parse<TVerdict>(verdict);
        }

        private static bool IsErrorCode(string verdict)
        {
            return verdict.StartsWith("0x", StringComparison.OrdinalIgnoreCase) &&
                   uint.TryParse(verdict.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out _);
        }
    }

    public sealed class AntiphishingUrlCheckerFacade : IAntiphishingUrlCheckerFacade
    {
        private readonly AntiphishingInfrastructure _infrastructure;

        public AntiphishingUrlCheckerFacade(AntiphishingInfrastructure infrastructure)
        {
            _infrastructure = infrastructure;
        }

        public AntiphishingEngineVerdict CheckUrl(string url, AntiphishingKsnSettings ksnSettings)
        {
            return _infrastructure.AntiphishingUrls.Check(url, AntiphishingEngineVerdict.Clean);
        }
    }

    public sealed class WmufUrlCheckerFacade : IWmufUrlCheckerFacade
    {
        private readonly AntiphishingInfrastructure _infrastructure;

        public WmufUrlCheckerFacade(AntiphishingInfrastructure infrastructure)
        {
            _infrastructure = infrastructure;
        }

        public WmufEngineVerdict CheckUrl(string url, WmufKsnSettings ksnSettings)
        {
            return _infrastructure.WmufUrls.Check(url, WmufEngineVerdict.Safe);
        }
    }

    public sealed class AntiphishingMailCheckerFacade : IAntiphishingMailCheckerFacade
    {
        private static readonly Dictionary<AntiphishingEngineVerdict, PhishingUrlEngineVerdict> UrlVerdicts = new Dictionary<AntiphishingEngineVerdict, PhishingUrlEngineVerdict>
        {
            { AntiphishingEngineVerdict.Phishing, PhishingUrlEngineVerdict.CytazoPhishing },
            { AntiphishingEngineVerdict.DbDetect, PhishingUrlEngineVerdict.DatabaseDetect },
            { AntiphishingEngineVerdict.HeurDetect, PhishingUrlEngineVerdict.HeuristicDetect }
        };

        private readonly AntiphishingInfrastructure _infrastructure;

        public AntiphishingMailCheckerFacade(AntiphishingInfrastructure infrastructure)
        {
            _infrastructure = infrastructure;
        }

        /// <summary>
        /// Checks the mail's URLs and every listed URL that its parts or attachments hold; the stand-in
        /// makes no silent detection.
        /// </summary>
        public MailEngineCheckingResult CheckMail(MailData mailData, AntiphishingKsnSettings ksnSettings, TimeSpan timeout, bool checkUrls)
        {
            var stopwatch = Stopwatch.StartNew();
            var text = string.Join("\n", mailData.MimeParts.Concat(mailData.Attachments.Select(attachment => attachment.Content)).Select(ReadAndRewind));
            var detectedUrls = mailData.Urls
                .Concat(_infrastructure.AntiphishingUrls.Urls.Where(url => text.Contains(url, StringComparison.OrdinalIgnoreCase)))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(url => new { url, verdict = _infrastructure.AntiphishingUrls.Check(url, AntiphishingEngineVerdict.Clean) })
                .Where(item => item.verdict != AntiphishingEngineVerdict.Clean)
                .ToArray();
            var engineVerdict = new[] { AntiphishingEngineVerdict.Phishing, AntiphishingEngineVerdict.DbDetect, AntiphishingEngineVerdict.HeurDetect }
                .FirstOrDefault(verdict => detectedUrls.Any(item => item.verdict == verdict));
            return new MailEngineCheckingResult(engineVerdict,
                detectedUrls.Select(item => new EngineDetectedUrl(item.url, UrlVerdicts[item.verdict])).ToArray(),
                false,
                stopwatch.Elapsed >= timeout);
        }

        private static string ReadAndRewind(Stream stream)
        {
            var text = stream.ConvertToString(Encoding.UTF8, true);
            stream.SetStreamToProcessingSuitableState();
            return text;
        }
    }

    public sealed class UrlNormalizer : IUrlNormalizer
    {
        public UrlNormalizer(AntiphishingInfrastructure infrastructure)
        {
        }

        /// <summary>
        /// True when the URL parses as an absolute URL with a host; a www. address is read as http.
        /// </summary>
        public bool IsUrlNormalizable(string url)
        {
            var candidate = url.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" + url : url;
            return Uri.TryCreate(candidate, UriKind.Absolute, out var uri) && uri.Host.Length > 0;
        }
    }
}
