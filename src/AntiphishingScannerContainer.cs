/*
 * Builds the antiphishing infrastructure and its helpers by registering factories with the base
 * lite container. Each registration yields a delegate, and the factories reach one another through
 * those delegates, so invoking InfrastructureFacade pulls in the tracer, the config holder, the
 * Ksn environment, the object cache, a Ksn state change handler and the permission checker. Folder
 * arguments arrive as delegates and are read only when the factory that uses them runs.
 */
using System;
using System.IO;
using Enterprise.AI.Interfaces;
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Antiphishing.Interop;
using Enterprise.Common.EkaCache;
using Enterprise.Common.EkaEnviroments;
using Enterprise.Common.EkaTracer;
using Enterprise.Common.Helpers;
using Enterprise.Common.Installation.Paths;
using Enterprise.Common.Ksn;
using Enterprise.Common.LiteContainer;
using Enterprise.Common.Utilities;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Containers;
using Enterprise.Eka.Interfaces;

namespace Enterprise.Scanning.Antiphishing
{
	public class AntiphishingScannerContainer : LiteContainerBase
	{
		private readonly CommonOutprocServiceContainer _commonOutprocServiceContainer;
		private readonly Func<InfrastructureConfigHolder> _infrastructureConfigHolder;
		private readonly KsnProductInfo _ksnProductInfo;
		private readonly string _productVersionForKsn;
		/// <summary>
		/// Delegate for the folder that receives the persistent queue database;
		/// CreateAntiphishingInfrastructure creates this folder and CreateKsnEnvironment places
		/// antiphishing_pq.db inside it.
		/// </summary>
		private readonly Func<string> _persistentQueueFolder;
		private readonly Func<IKsnStatisticsPermissionChecker> _ksnStatisticsPermissionChecker;
		private readonly Func<string, KsnPathProvider> _ksnPathProviderCreator;
		private readonly Func<IObjectsCache> _objectsCache;
		private readonly Func<IEkaTracer> _ekaTracer;

		/// <summary>
		/// ksnBasesFolder, moduleCacheFolder and ksnStateChangeNotifier are only captured by the
		/// registration lambdas below and are not kept in fields.
		/// </summary>
		public AntiphishingScannerContainer(ILiteContainerContentManager container, CommonOutprocServiceContainer commonOutprocServiceContainer, KsnProductInfo ksnProductInfo, string productVersionForKsn, Func<string> ksnBasesFolder, Func<string> moduleCacheFolder, Func<string> persistentQueueFolder, Func<IKsnStatisticsPermissionChecker> ksnStatisticsPermissionChecker, Func<string, KsnPathProvider> ksnPathProviderCreator, Func<IKsnStateChangeNotifier> ksnStateChangeNotifier) : base(container)
		{
			_commonOutprocServiceContainer = commonOutprocServiceContainer;
			_ksnProductInfo = ksnProductInfo;
			_productVersionForKsn = productVersionForKsn;
			_persistentQueueFolder = persistentQueueFolder;
			_ksnStatisticsPermissionChecker = ksnStatisticsPermissionChecker;
			_ksnPathProviderCreator = ksnPathProviderCreator;
			// Temp folders live under the module cache folder; their TempFolderPath later becomes
			// the infrastructure config's ModuleCacheFolder.
			var tempFoldersManager = RegisterSingleton(() => new TempFoldersManager(moduleCacheFolder(), commonOutprocServiceContainer.ComponentLogger(), commonOutprocServiceContainer.DelayedJobExecuter()));
			// Path.GetFullPath turns a relative bases folder into an absolute one, resolved
			// against the current directory at the moment the factory runs.
			AntiphishingBasesFolder = RegisterSingleton(() => Path.GetFullPath(ksnBasesFolder()));
			_objectsCache = RegisterSingleton<IObjectsCache>(() => new ObjectsCache(commonOutprocServiceContainer.DelayedJobExecuter(), commonOutprocServiceContainer.CurrentTimeProvider(), commonOutprocServiceContainer.ComponentLogger(), 104857600ul, 10000));
			_ekaTracer = RegisterSingleton(CreateEkaTracer);
			_infrastructureConfigHolder = RegisterSingleton(() => CreateInfrastructureConfigHolder(commonOutprocServiceContainer.InstallationPathResolver().GetInitialPath(), tempFoldersManager().TempFolderPath, AntiphishingBasesFolder()));
			// The notifier delegate is handed through unresolved and invoked only inside
			// CreateAntiphishingInfrastructure.
			InfrastructureFacade = RegisterSingleton(() => CreateAntiphishingInfrastructure(ksnStateChangeNotifier));
			var rawUrlNormalizer = RegisterSingleton(() => new UrlNormalizer(InfrastructureFacade()));
			UrlNormalizer = () => rawUrlNormalizer();
		}

		public Func<AntiphishingInfrastructure> InfrastructureFacade { get; }
		public Func<string> AntiphishingBasesFolder { get; }
		public Func<IUrlNormalizer> UrlNormalizer { get; }

		/// <summary>
		/// Protected virtual so a subclass can supply a different environment. The installation
		/// identifier is loaded from configuration on every call, and the bases folder is passed
		/// both directly and through the path provider created from it.
		/// </summary>
		protected virtual IEkaEnvironment CreateKsnEnvironment()
		{
			return new AntiphishingEnvironment(AntiphishingBasesFolder(), _ksnPathProviderCreator(AntiphishingBasesFolder()), _ksnProductInfo, _productVersionForKsn, _commonOutprocServiceContainer.ConfigurationManager().Load<IInstallationIdentitySubset>().InstallationIdentifier, Path.Combine(_persistentQueueFolder(), "antiphishing_pq.db"));
		}

		/// <summary>
		/// Wraps the component logger in a level-mapping tracer, then adds one adjustment record
		/// that ties the message "No valid routes found!" to the Warning and Error levels.
		/// </summary>
		private IEkaTracer CreateEkaTracer()
		{
			return new TraceMessagesAdjustmentEkaTracerAdapter(new EkaTracerAdapter(_commonOutprocServiceContainer.ComponentLogger(), EkaTraceLevelMappings.ToErrorsAndVerbose), new [] {new TraceMessageAdjustmentRecord("No valid routes found!", EkaTraceLevel.Warning, EkaTraceLevel.Error)});
		}

		private AntiphishingInfrastructure CreateAntiphishingInfrastructure(Func<IKsnStateChangeNotifier> ksnStateChangeNotifier)
		{
			// The folder must exist before the infrastructure is built, because the environment
			// points its persistent queue database into it.
			PathHelper.EnsureDirectoryExists(_persistentQueueFolder());
			return new AntiphishingInfrastructure(_ekaTracer(), _infrastructureConfigHolder().InfrastructureConfig, new EkaEnvironmentLoggingDecorator(_commonOutprocServiceContainer.ComponentLogger(), CreateKsnEnvironment()), _objectsCache(), new KsnStateChangeHandler(nameof(AntiphishingScannerContainer), ksnStateChangeNotifier()), _ksnStatisticsPermissionChecker());
		}

		/// <summary>
		/// The two .kvdb files sit in the product folder beside a fixed list of five modules; the
		/// initializer then sets ModuleCacheFolder to the temp folder path that arrives as
		/// moduleCacheFolder.
		/// </summary>
		private static InfrastructureConfigHolder CreateInfrastructureConfigHolder(string productFolder, string moduleCacheFolder, string basesFolder)
		{
			return new InfrastructureConfigHolder(productFolder, Path.Combine(productFolder, "antiphishing_settings.kvdb"), Path.Combine(productFolder, "antiphishing_storage.kvdb"), new[] {"instrumental.esm", "app_core.esm", "ksn.esm", "cf_config.esm", "crypto_pdk.esm"}, true) { InfrastructureConfig = { ModuleCacheFolder = moduleCacheFolder, BasesFolder = basesFolder } };
		}
	}
}
