/*
 * Decides how a failed URL check is reported. ProcessException either writes the full exception as
 * an error and flushes the in-memory log buffer, or writes only the exception message to the
 * support information log. The full path is taken when the always-save flag is set, when the
 * exception is not an EkaException, or when its code is not one of three listed codes.
 * LogExceptionAndFlushMemoryBuffer is public, so callers can also request the full path directly.
 */
using System;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Common.PostMortemDebugging;
using Enterprise.Eka.Interfaces;

namespace Enterprise.Scanning.Antiphishing
{
    public class UrlCheckExceptionProcessor
    {
        private readonly ISupportInformationLogger _supportInformationLogger;
        private readonly IComponentLogger _componentLogger;
        private readonly IMemoryLogFlusher _memoryLogFlusher;
        private readonly bool _alwaysSaveMemoryLogOnUrlProccessErrors;

        public UrlCheckExceptionProcessor(ISupportInformationLogger supportInformationLogger,
                                          IComponentLogger componentLogger,
                                          IMemoryLogFlusher memoryLogFlusher,
                                          bool alwaysSaveMemoryLogOnUrlProccessErrors)
        {
            _supportInformationLogger = supportInformationLogger;
            _componentLogger = componentLogger;
            _memoryLogFlusher = memoryLogFlusher;
            _alwaysSaveMemoryLogOnUrlProccessErrors = alwaysSaveMemoryLogOnUrlProccessErrors;
        }

        public void ProcessException(string url, Exception exception)
        {
            var ekaException = exception as EkaException;
            // True for every EkaException except the three listed codes; those three codes are the
            // only case that can take the short support-log path.
            var isInternalErrorOrInvalidValueException = ekaException != null &&
                                                         ekaException.EkaErrorCode != 0x8000004B &&
                                                         ekaException.EkaErrorCode != 0x80000040 &&
                                                         ekaException.EkaErrorCode != 0x80000072;

            // Example with the flag off: a non-Eka InvalidOperationException takes the full path,
            // while an EkaException with code 0x80000040 goes only to the support log.
            if (_alwaysSaveMemoryLogOnUrlProccessErrors || ekaException == null || isInternalErrorOrInvalidValueException)
            {
                LogExceptionAndFlushMemoryBuffer(url, exception);
            }
            else
            {
                _supportInformationLogger.Log(GetErrorMessage(url, exception.Message));
            }
        }

        public void LogExceptionAndFlushMemoryBuffer(string url, Exception exception)
        {
            // Logs the full exception text from ConvertToString, whereas the support-log path logs
            // only the message.
            _componentLogger.WriteError(GetErrorMessage(url, ExceptionHandling.ConvertToString(exception)));
            // Every report on the full path also flushes the memory log buffer.
            _memoryLogFlusher.Flush();
        }

        private static string GetErrorMessage(string url, string errorMessage)
        {
            // Example: url x with message boom gives "Url x cannot be checked: boom".
            return "Url " + url + " cannot be checked: " + errorMessage;
        }
    }
}
