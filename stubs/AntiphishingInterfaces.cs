// Replaces the outside assembly Enterprise.Antiphishing.Interfaces for this project: the types
// through which the library talks to the phishing engine.
using System;
using System.Collections.Generic;
using System.IO;

namespace Enterprise.Antiphishing.Interfaces
{
    [Serializable]
    public class AntiphishingKsnSettings
    {
    }

    [Serializable]
    public class WmufKsnSettings
    {
    }

    public enum AntiphishingEngineVerdict
    {
        Clean,
        Phishing,
        DbDetect,
        HeurDetect
    }

    public enum WmufEngineVerdict
    {
        Safe,
        Phishing,
        Fraud
    }

    public enum PhishingUrlEngineVerdict
    {
        CytazoPhishing,
        DatabaseDetect,
        HeuristicDetect
    }

    public sealed class AttachmentData
    {
        public AttachmentData(string fileName, string contentType, Stream content)
        {
            FileName = fileName;
            ContentType = contentType;
            Content = content;
        }

        public string FileName { get; }
        public string ContentType { get; }
        public Stream Content { get; }
    }

    public sealed class MailData
    {
        public MailData(Stream[] mimeParts, AttachmentData[] attachments, IEnumerable<string> urls, string sourceMailServerAddress, string subject)
        {
            MimeParts = mimeParts;
            Attachments = attachments;
            Urls = urls;
            SourceMailServerAddress = sourceMailServerAddress;
            Subject = subject;
        }

        public Stream[] MimeParts { get; }
        public AttachmentData[] Attachments { get; }
        public IEnumerable<string> Urls { get; }
        public string SourceMailServerAddress { get; }
        public string Subject { get; }
    }

    public sealed class EngineDetectedUrl
    {
        public EngineDetectedUrl(string url, PhishingUrlEngineVerdict verdict)
        {
            Url = url;
            Verdict = verdict;
        }

        public string Url { get; }
        public PhishingUrlEngineVerdict Verdict { get; }
    }

    public sealed class MailEngineCheckingResult
    {
        public MailEngineCheckingResult(AntiphishingEngineVerdict engineVerdict, EngineDetectedUrl[] detectedUrls, bool hasSilentDetect, bool isTimeoutOccurred)
        {
            EngineVerdict = engineVerdict;
            DetectedUrls = detectedUrls;
            HasSilentDetect = hasSilentDetect;
            IsTimeoutOccurred = isTimeoutOccurred;
        }

        public AntiphishingEngineVerdict EngineVerdict { get; }
        public EngineDetectedUrl[] DetectedUrls { get; }
        public bool HasSilentDetect { get; }
        public bool IsTimeoutOccurred { get; }
    }

    public interface IAntiphishingMailCheckerFacade
    {
        MailEngineCheckingResult CheckMail(MailData mailData, AntiphishingKsnSettings ksnSettings, TimeSpan timeout, bool checkUrls);
    }

    public interface IAntiphishingUrlCheckerFacade
    {
        AntiphishingEngineVerdict CheckUrl(string url, AntiphishingKsnSettings ksnSettings);
    }

    public interface IWmufUrlCheckerFacade
    {
        WmufEngineVerdict CheckUrl(string url, WmufKsnSettings ksnSettings);
    }

    public interface IUrlNormalizer
    {
        bool IsUrlNormalizable(string url);
    }
}
