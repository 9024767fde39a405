// Stands in for the phishing engine's infrastructure (Enterprise.Antiphishing.Interop) for this
// project; the engine itself is not here.
using System;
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
        public AntiphishingInfrastructure(IEkaTracer tracer, InfrastructureConfig config, IEkaEnvironment environment, IObjectsCache objectsCache,
            KsnStateChangeHandler ksnStateChangeHandler, IKsnStatisticsPermissionChecker ksnStatisticsPermissionChecker)
        {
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
