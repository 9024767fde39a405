// Replaces the outside assemblies Enterprise.Common.LiteContainer, Enterprise.Containers,
// Enterprise.Common.Installation.Paths and Enterprise.Configuration for this project: the shared
// service container hands out what its caller built it from.
using System;
using System.Linq;
using System.Threading;
using Enterprise.Common.Installation.Paths;
using Enterprise.Common.Logging;
using Enterprise.Configuration;

namespace Enterprise.Common.LiteContainer
{
    public interface ILiteContainerContentManager
    {
    }

    public sealed class LiteContainerContentManager : ILiteContainerContentManager
    {
    }

    public abstract class LiteContainerBase
    {
        protected LiteContainerBase(ILiteContainerContentManager contentManager)
        {
        }

        /// <summary>
        /// The factory runs on the first call, once, even from several threads; later calls get the same instance.
        /// </summary>
        protected Func<T> RegisterSingleton<T>(Func<T> factory)
        {
            var instance = new Lazy<T>(factory, LazyThreadSafetyMode.ExecutionAndPublication);
            return () => instance.Value;
        }
    }
}

namespace Enterprise.Containers
{
    public sealed class DelayedJobExecuter
    {
    }

    public sealed class CurrentTimeProvider
    {
    }

    public sealed class CommonOutprocServiceContainer
    {
        private readonly IComponentLogger _componentLogger;
        private readonly DelayedJobExecuter _delayedJobExecuter;
        private readonly CurrentTimeProvider _currentTimeProvider;
        private readonly InstallationPathResolver _installationPathResolver;
        private readonly ConfigurationManager _configurationManager;

        public CommonOutprocServiceContainer(IComponentLogger componentLogger, DelayedJobExecuter delayedJobExecuter, CurrentTimeProvider currentTimeProvider,
            InstallationPathResolver installationPathResolver, ConfigurationManager configurationManager)
        {
            _componentLogger = componentLogger;
            _delayedJobExecuter = delayedJobExecuter;
            _currentTimeProvider = currentTimeProvider;
            _installationPathResolver = installationPathResolver;
            _configurationManager = configurationManager;
        }

        public IComponentLogger ComponentLogger() => _componentLogger;
        public DelayedJobExecuter DelayedJobExecuter() => _delayedJobExecuter;
        public CurrentTimeProvider CurrentTimeProvider() => _currentTimeProvider;
        public InstallationPathResolver InstallationPathResolver() => _installationPathResolver;
        public ConfigurationManager ConfigurationManager() => _configurationManager;
    }
}

namespace Enterprise.Common.Installation.Paths
{
    public sealed class InstallationPathResolver
    {
        private readonly string _initialPath;

        public InstallationPathResolver(string initialPath)
        {
            _initialPath = initialPath;
        }

        public string GetInitialPath() => _initialPath;
    }
}

namespace Enterprise.Configuration
{
    public sealed class ConfigurationManager
    {
        private readonly object[] _subsets;

        public ConfigurationManager(params object[] subsets)
        {
            _subsets = subsets;
        }

        /// <summary>
        /// The settings subset of type T that the manager was given.
        /// </summary>
        public T Load<T>() => _subsets.OfType<T>().Single();
    }
}

namespace Enterprise.Configuration.Subsets.Updates
{
    public interface IInstallationIdentitySubset
    {
        Guid InstallationIdentifier { get; }
    }

    public sealed class InstallationIdentitySubset : IInstallationIdentitySubset
    {
        public InstallationIdentitySubset(Guid installationIdentifier)
        {
            InstallationIdentifier = installationIdentifier;
        }

        public Guid InstallationIdentifier { get; }
    }
}
