// Replaces the outside assembly Enterprise.Common.Utilities for this project: only the members
// that the library calls, doing that work for real.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Enterprise.Common.Logging;
using Enterprise.Containers;

namespace Enterprise.Common.Utilities
{
    public static class UrlExtractor
    {
        private static readonly Regex UrlPattern = new Regex(
            @"\b(?:(?:https?|ftp)://|www\.|mailto:)[^\s<>""'()\[\]{}]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// The http, https, ftp, www. and mailto: links in the text, in the order they stand.
        /// </summary>
        public static string[] ExtractPotentiallyPhishingUrlsFromText(string text)
        {
            return UrlPattern.Matches(text)
                .Select(match => match.Value.TrimEnd('.', ',', ';', ':', '!', '?'))
                .ToArray();
        }
    }

    public static class SpecialBehaviourInfoProvider
    {
        public static bool IsJalsanorUrlParserDisabled =>
            Environment.GetEnvironmentVariable("JALSANOR_URL_PARSER_DISABLED") == "1";
    }

    public static class PathHelper
    {
        public static void EnsureDirectoryExists(string path)
        {
            Directory.CreateDirectory(path);
        }
    }

    public sealed class TempFoldersManager
    {
        public TempFoldersManager(string folder, IComponentLogger logger, DelayedJobExecuter delayedJobExecuter)
        {
            TempFolderPath = Path.Combine(folder, "temp");
            Directory.CreateDirectory(TempFolderPath);
            logger.WriteVerbose("Temp folder: " + TempFolderPath);
        }

        public string TempFolderPath { get; }
    }
}
