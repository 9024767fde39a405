/*
 * Builds the library's objects into one working graph inside a fresh temporary folder. It first
 * writes two bases files that pair each URL with a verdict name or a hex code. All logging goes to
 * one in-memory writer. Checks go through a pool adapter that holds a single pooled checker. Put
 * stores text as an object named by a new Guid, and CheckMail and CheckJalsanorParsedMail store
 * their parts that way before calling the adapter. WithVariable and the two test classes change
 * process-wide environment variables, which is why test parallelization is turned off for the
 * whole assembly.
 */
using System;
using System.IO;
using System.Linq;
using Enterprise.AI.Interfaces;
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Antiphishing.Interop;
using Enterprise.Common.Installation.Paths;
using Enterprise.Common.Ksn;
using Enterprise.Common.LiteContainer;
using Enterprise.Common.Logging;
using Enterprise.Common.Mailing;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Common.Services.ServiceProcessManagement;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Containers;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antiphishing;
using Enterprise.Scanning.Antiphishing.Wmuf;
using Enterprise.Scanning.Common.Mime;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Scanning.Antiphishing.Tests
{
    /// <summary>
    /// The library's classes joined as the example joins them, over the engine stand-in and a
    /// temporary bases folder and object store.
    /// </summary>
    internal sealed class Harness : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory makes a new, uniquely named folder on each call. xUnit builds a
        /// new test-class instance, and so a new Harness, for every test, so no two tests share
        /// files.
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory("antiphishing-tests-").FullName;
        /// <summary>
        /// Every log line stays in memory, so tests can search Log.ToString() for messages and read
        /// Log.Flushes to count flushes.
        /// </summary>
        public readonly CountingWriter Log = new CountingWriter();
        public readonly TextWriterLogger<AntiphishingScanningType> Logger;
        public readonly AntiphishingScannerContainer Container;
        public readonly AntiphishingUrlChecker UrlChecker;
        public readonly WmufUrlsChecker WmufChecker;
        public readonly AntiphishingMailChecker Checker;
        public readonly FolderObjectStore Store;
        /// <summary>
        /// This starts out not shutting down. A test sets IsShuttingDown to make the adapter skip
        /// checks.
        /// </summary>
        public readonly OutprocControllerStateProvider State = new OutprocControllerStateProvider();
        public readonly AntiphishingMailCheckerAdapterForPool Adapter;

        public Harness()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "bases"));
            Directory.CreateDirectory(Path.Combine(Folder, "store"));
            // Each line holds a URL, a space and either a verdict name or a hex code. The tests
            // expect fail.test to give Error and bad-url to be passed over as malformed, even
            // though bad-url is listed.
            File.WriteAllText(Path.Combine(Folder, "bases", "antiphishing_urls.txt"),
                "http://ksn.test/ Phishing\nhttp://db.test/ DbDetect\nhttp://heur.test/ HeurDetect\nhttp://fail.test/ 0x80000040\nbad-url Phishing\n");
            // The WMUF list has no heur.test line and names db.test differently from the
            // antiphishing list. So a URL can be detected by one checker and clean for the other.
            File.WriteAllText(Path.Combine(Folder, "bases", "wmuf_urls.txt"),
                "http://ksn.test/ Phishing\nhttp://db.test/ Fraud\nhttp://fail.test/ 0x80000072\nbad-url Phishing\n");
            Logger = new TextWriterLogger<AntiphishingScanningType>(Log);
            // The installation path resolver is rooted at Folder. The configuration gets a fresh
            // installation Guid on each run.
            var commonContainer = new CommonOutprocServiceContainer(Logger, new DelayedJobExecuter(), new CurrentTimeProvider(),
                new InstallationPathResolver(Folder), new ConfigurationManager(new InstallationIdentitySubset(Guid.NewGuid())));
            // The container calls these factories for its folders. The bases path goes through
            // store/.. on purpose: ContainerBuildsTheInfrastructureFromItsFolders expects it to
            // come back as Folder/bases, and it expects the queue folder to have been created.
            Container = new AntiphishingScannerContainer(new LiteContainerContentManager(), commonContainer, new KsnProductInfo(), "1.0",
                () => Path.Combine(Folder, "store", "..", "bases"), () => Path.Combine(Folder, "modules"), () => Path.Combine(Folder, "queue"),
                () => new KsnStatisticsPermissionChecker(), folder => new KsnPathProvider(folder), () => new KsnStateChangeNotifier());
            // One processor with Logger in all three logger roles is shared by every checker, so
            // every reported failure lands in Log. The false argument is the alwaysSaveMemoryLog
            // switch that OnlyTheQuietEngineCodesAreReportedQuietly varies.
            var exceptionProcessor = new UrlCheckExceptionProcessor(Logger, Logger, Logger, false);
            // Both URL checkers use the container's infrastructure facade and URL normalizer. The
            // container hands out the same instance of each on every call.
            UrlChecker = new AntiphishingUrlChecker(exceptionProcessor, new AntiphishingUrlCheckerFacade(Container.InfrastructureFacade()), Logger, Container.UrlNormalizer());
            WmufChecker = new WmufUrlsChecker(exceptionProcessor, new WmufUrlCheckerFacade(Container.InfrastructureFacade()), Logger, Container.UrlNormalizer());
            Store = new FolderObjectStore(Path.Combine(Folder, "store"));
            // The 30-second CheckTimeout is a property that RuleTests sets to zero. Every check
            // through Adapter reaches this one Checker, so the change applies to all of that
            // test's later checks.
            Checker = new AntiphishingMailChecker(exceptionProcessor, TimeSpan.FromSeconds(30), new AntiphishingMailCheckerFacade(Container.InfrastructureFacade()),
                UrlChecker, WmufChecker, new MimePartsStorageReader(Logger, Store), Store, Logger);
            // A pool of size 1 lets one check run at a time. If a call never gave its object back,
            // the next TryTake would wait 30 seconds and then throw TimeoutException.
            Adapter = new AntiphishingMailCheckerAdapterForPool(
                new ObjectsPool<IAntiphishingMailChecker>(() => new TestableAntiphishingMailCheckerDecorator(Checker), 1), TimeSpan.FromSeconds(30), State, Logger);
        }

        /// <summary>
        /// Defaults are heuristic scanning with mode Enabled, WMUF on, the subject "Hello" and
        /// default KSN settings. Tests change single values by named argument.
        /// </summary>
        public static AntiphishingCheckMailParameters Parameters(string[] urls, HeuristicMailScannerMode mode = HeuristicMailScannerMode.Enabled,
            AntiphishingScanningType type = AntiphishingScanningType.Heuristic, bool useWmuf = true, string subject = "Hello")
        {
            return new AntiphishingCheckMailParameters(subject, urls, "localhost", new AntiphishingKsnSettings(), new WmufKsnSettings(), type, mode, useWmuf);
        }

        /// <summary>
        /// The file name is the Guid's string form, which is the name FolderObjectStore.OpenObject
        /// looks for. File.WriteAllText writes UTF-8 without a byte order mark, so ASCII text has
        /// one byte per character.
        /// </summary>
        public Guid Put(string text)
        {
            var id = Guid.NewGuid();
            File.WriteAllText(Path.Combine(Folder, "store", id.ToString()), text);
            return id;
        }

        /// <summary>
        /// Each part becomes its own stored object, and no attachments are passed.
        /// </summary>
        public MailCheckingResult CheckMail(AntiphishingCheckMailParameters parameters, params string[] parts)
        {
            return Adapter.CheckMail(new AntiphishingCheckMailParametersWithExternalExtractedMimeParts(
                parts.Select(Put).ToArray(), new AntispamMessageAttachment[0], parameters));
        }

        /// <summary>
        /// The parts back to back in one stored object.
        /// </summary>
        public MailCheckingResult CheckJalsanorParsedMail(AntiphishingCheckMailParameters parameters, params string[] parts)
        {
            // Offsets are character counts, which equal byte offsets only while the parts are
            // ASCII. For parts "ab" and "cde", the stored object is "abcde", the offsets are 0 and
            // 2 and the sizes are 2 and 3.
            var offsets = parts.Select((part, i) => (long)string.Concat(parts.Take(i)).Length);
            return Adapter.CheckJalsanorParsedMail(new AntiphishingCheckMailParametersWithJalsanorExtractedMimeParts(Put(string.Concat(parts)),
                parts.Zip(offsets, (part, offset) => new StoredMimePartModel(offset, part.Length)).ToArray(), new StoredAttachmentMimePartModel[0], parameters));
        }

        /// <summary>
        /// The variable is set to "1", which is the value the code reading PRODUCT_TEST_MODE and
        /// JALSANOR_URL_PARSER_DISABLED checks for. The finally block restores the old value even
        /// when the action throws. If the variable was unset, saved is null and restoring removes
        /// it again.
        /// </summary>
        public static void WithVariable(string name, Action action)
        {
            var saved = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, "1");
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable(name, saved);
            }
        }

        public void Dispose()
        {
            // This deletes recursively, removing the bases, store and queue contents together.
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// The logger wraps this writer in TextWriter.Synchronized, whose Flush calls this override. So
    /// Flushes counts every Flush made through the logger as a memory-log flusher.
    /// </summary>
    internal sealed class CountingWriter : StringWriter
    {
        public int Flushes { get; private set; }

        public override void Flush()
        {
            Flushes++;
            base.Flush();
        }
    }
}
