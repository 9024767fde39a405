// Replaces the outside assemblies Enterprise.Common.Logging and Enterprise.Common.PostMortemDebugging
// for this project: the logging interfaces the library calls, and one logger that writes them all.
using System.IO;
using Enterprise.Common.PostMortemDebugging;

namespace Enterprise.Common.Logging
{
    public interface IComponentLogger
    {
        void WriteVerbose(string message);
        void WriteInformation(string message);
        void WriteError(string message);
    }

    public interface IComponentLogger<in T> : IComponentLogger
    {
        void Write(T value);
    }

    public interface ISupportInformationLogger
    {
        void Log(string message);
    }

    /// <summary>
    /// Writes "level: message" lines to the given writer; Flush flushes it.
    /// </summary>
    public sealed class TextWriterLogger<T> : IComponentLogger<T>, ISupportInformationLogger, IMemoryLogFlusher
    {
        private readonly TextWriter _writer;

        public TextWriterLogger(TextWriter writer)
        {
            _writer = TextWriter.Synchronized(writer);
        }

        public void WriteVerbose(string message) => WriteLine("verbose", message);

        public void WriteInformation(string message) => WriteLine("information", message);

        public void WriteError(string message) => WriteLine("error", message);

        public void Write(T value) => WriteLine("verbose", value?.ToString());

        public void Log(string message) => WriteLine("support", message);

        public void Flush() => _writer.Flush();

        private void WriteLine(string level, string message)
        {
            _writer.WriteLine(level + ": " + message);
        }
    }
}

namespace Enterprise.Common.PostMortemDebugging
{
    public interface IMemoryLogFlusher
    {
        void Flush();
    }
}
