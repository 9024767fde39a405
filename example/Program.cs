// Checks one mail end to end, doing the caller's part: it joins the library's classes as the
// product does, stores the mail in a folder object store and prints both entry points' results.
using System;
using System.Collections.Generic;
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
using Enterprise.Common.Utilities;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Containers;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antiphishing;
using Enterprise.Scanning.Antiphishing.Wmuf;
using Enterprise.Scanning.Common.Mime;

namespace Example
{
    /// <summary>
    /// Main reads the command line; Run builds the checker, stores the input files as objects in a
    /// temporary folder and sends the same mail through both entry points with one parameters
    /// object, so their printed results can be compared.
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: <bases-folder> <subject> <part-file>... [--attach <file>]... [--header \"<header line>\"]...";

        public static int Main(string[] args)
        {
            var parts = new List<string>();
            var attachments = new List<string>();
            var headers = new List<string>();
            // Starts at index 2 because args[0] is the bases folder and args[1] the subject; any
            // word that is neither flag is a part file, so b s p1 --attach a p2 gives the parts p1
            // and p2 and the attachment a.
            for (var i = 2; i < args.Length; i++)
            {
                var list = args[i] == "--attach" ? attachments : args[i] == "--header" ? headers : parts;
                // The ++i steps past the flag onto its value; a flag with nothing after it, as in
                // b s p1 --header, reaches args.Length and clears the parts so that the usage
                // check below fails.
                if (list != parts && ++i == args.Length)
                {
                    parts.Clear();
                    break;
                }
                list.Add(args[i]);
            }
            // Also catches fewer than three words, or flags with no part file; returning here
            // keeps args[0] and args[1] from being read when they are missing.
            if (parts.Count == 0)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            // The GUID keeps each run's folder apart from any other run's; every path Run builds
            // from it is removed in the finally block.
            var workFolder = Path.Combine(Path.GetTempPath(), "antiphishing-example-" + Guid.NewGuid());
            try
            {
                Run(args[0], args[1], parts, attachments, headers, workFolder);
                return 0;
            }
            catch (Exception exception)
            {
                // Exit codes: 0 on success, 1 for any exception from Run, such as an unreadable
                // input file, and 2 for a bad command line.
                Console.Error.WriteLine("error: " + exception.Message);
                return 1;
            }
            finally
            {
                // The folder may not exist, because Run reads every input file before creating it,
                // so a missing input throws first.
                if (Directory.Exists(workFolder))
                {
                    Directory.Delete(workFolder, true);
                }
            }
        }

        private static void Run(string basesFolder, string subject, List<string> partFiles, List<string> attachmentFiles, List<string> headers, string workFolder)
        {
            var partContents = partFiles.Select(File.ReadAllBytes).ToArray();
            var attachmentContents = attachmentFiles.Select(File.ReadAllBytes).ToArray();
            var storeFolder = Path.Combine(workFolder, "store");
            Directory.CreateDirectory(storeFolder);

            var logger = new TextWriterLogger<AntiphishingScanningType>(Console.Error);
            var commonContainer = new CommonOutprocServiceContainer(logger, new DelayedJobExecuter(), new CurrentTimeProvider(),
                new InstallationPathResolver(Path.Combine(workFolder, "product")), new ConfigurationManager(new InstallationIdentitySubset(Guid.NewGuid())));
            // The modules and queue paths, like the product path above, sit under the work folder
            // and go with it; the bases folder comes from the caller and lies outside the cleanup.
            var container = new AntiphishingScannerContainer(new LiteContainerContentManager(), commonContainer, new KsnProductInfo(), "1.0",
                () => basesFolder, () => Path.Combine(workFolder, "modules"), () => Path.Combine(workFolder, "queue"),
                () => new KsnStatisticsPermissionChecker(), folder => new KsnPathProvider(folder), () => new KsnStateChangeNotifier());

            var exceptionProcessor = new UrlCheckExceptionProcessor(logger, logger, logger, false);
            var urlChecker = new AntiphishingUrlChecker(exceptionProcessor, new AntiphishingUrlCheckerFacade(container.InfrastructureFacade()), logger, container.UrlNormalizer());
            var wmufChecker = new WmufUrlsChecker(exceptionProcessor, new WmufUrlCheckerFacade(container.InfrastructureFacade()), logger, container.UrlNormalizer());
            var objectStore = new FolderObjectStore(storeFolder);
            // Each call of the factory builds a new decorated mail checker, but all of them share
            // the two URL checkers, the exception processor and the one object store, which their
            // storage reader reads from too.
            var pool = new ObjectsPool<IAntiphishingMailChecker>(() => new TestableAntiphishingMailCheckerDecorator(
                new AntiphishingMailChecker(exceptionProcessor, TimeSpan.FromSeconds(30), new AntiphishingMailCheckerFacade(container.InfrastructureFacade()),
                    urlChecker, wmufChecker, new MimePartsStorageReader(logger, objectStore), objectStore, logger)), 2);
            var checker = new AntiphishingMailCheckerAdapterForPool(pool, TimeSpan.FromSeconds(30), new OutprocControllerStateProvider(), logger);

            // What the mail parser would hand over: the URLs of the parts' text and of the subject.
            var extractedUrls = partContents.Select(content => AntiphishingScannerConstants.Encoding.GetString(content)).Append(subject)
                .SelectMany(UrlExtractor.ExtractPotentiallyPhishingUrlsFromText).ToArray();
            // Both entry points get this one parameters object; the --header lines are used only
            // to pick the heuristic mode, and attachment text adds no URLs to extractedUrls.
            var parameters = new AntiphishingCheckMailParameters(subject, extractedUrls, "localhost", new AntiphishingKsnSettings(), new WmufKsnSettings(),
                AntiphishingScanningType.Heuristic, HeuristicMailScannerModeHelper.GetHeuristicMailScannerMode(headers.ToArray()), true);

            // Writes the bytes to the store folder under a new GUID and returns that GUID as the
            // object's id; storing the same bytes twice gives two objects.
            Guid Store(byte[] content)
            {
                var id = Guid.NewGuid();
                File.WriteAllBytes(Path.Combine(storeFolder, id.ToString()), content);
                return id;
            }

            // Select is lazy, so the attachments are stored only when ToArray runs in the call
            // below, after the parts, since C# evaluates arguments left to right; every attachment
            // gets the same content type and its file name without the folder.
            var attachments = attachmentFiles.Select((file, i) => new AntispamMessageAttachment(Path.GetFileName(file), "application/octet-stream", Store(attachmentContents[i])));
            Print("CheckMail", checker.CheckMail(new AntiphishingCheckMailParametersWithExternalExtractedMimeParts(
                partContents.Select(Store).ToArray(), attachments.ToArray(), parameters)));

            // The parts, then the attachments, back to back in one stored object.
            long offset = 0;
            // Each part is an (offset, length) slice of the object stored below; parts of 10 and 4
            // bytes give (0, 10) and (10, 4), leaving offset at 14.
            var storedParts = new List<StoredMimePartModel>();
            foreach (var content in partContents)
            {
                storedParts.Add(new StoredMimePartModel(offset, content.Length));
                offset += content.Length;
            }
            // The attachments carry on where the parts end; a 6-byte attachment after the example
            // parts gets (14, 6), and the stored object is 20 bytes long.
            var storedAttachments = new List<StoredAttachmentMimePartModel>();
            for (var i = 0; i < attachmentContents.Length; i++)
            {
                storedAttachments.Add(new StoredAttachmentMimePartModel(Path.GetFileName(attachmentFiles[i]), "application/octet-stream", offset, attachmentContents[i].Length));
                offset += attachmentContents[i].Length;
            }
            // The bytes are joined in the same order the offsets were counted, parts then
            // attachments, so every slice points at its own content.
            var mailObject = Store(partContents.Concat(attachmentContents).SelectMany(content => content).ToArray());
            Print("CheckJalsanorParsedMail", checker.CheckJalsanorParsedMail(new AntiphishingCheckMailParametersWithJalsanorExtractedMimeParts(
                mailObject, storedParts.ToArray(), storedAttachments.ToArray(), parameters)));
        }

        /// <summary>
        /// Prints the result's own text and then five values taken from it, under a header naming
        /// the entry point.
        /// </summary>
        private static void Print(string entryPoint, MailCheckingResult result)
        {
            Console.WriteLine("== " + entryPoint);
            Console.WriteLine(result);
            Console.WriteLine("IsPhishingDetected: " + result.IsPhishingDetected());
            Console.WriteLine("IsDetectedByKsn: " + result.IsDetectedByKsn());
            Console.WriteLine("IsMailCheckingFailure: " + result.IsMailCheckingFailure());
            Console.WriteLine("GetKashellResult: " + result.GetKashellResult());
            Console.WriteLine("GetDetectionMethod: " + PhishingVerdictHelper.GetDetectionMethod(result));
        }
    }
}
