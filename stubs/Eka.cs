// Replaces the outside assemblies Enterprise.Eka.Interfaces, Enterprise.Common.EkaCache,
// Enterprise.Common.EkaTracer, Enterprise.Common.EkaEnviroments and Enterprise.Common.Cytazo for
// this project. The cache and the tracers are plain: nothing caches or traces through them here.
using System;
using Enterprise.Common.Ksn;
using Enterprise.Common.Logging;
using Enterprise.Containers;
using Enterprise.Eka.Interfaces;

namespace Enterprise.Eka.Interfaces
{
    public class EkaException : Exception
    {
        public EkaException(uint ekaErrorCode, string message)
            : base($"{message} (0x{ekaErrorCode:X8})")
        {
            EkaErrorCode = ekaErrorCode;
        }

        public uint EkaErrorCode { get; }
    }

    public interface IEkaEnvironment
    {
        bool ExpandEnvironmentVariable(string variableName, out string result);
    }

    public interface IEkaTracer
    {
    }
}

namespace Enterprise.Common.EkaCache
{
    public interface IObjectsCache
    {
    }

    public sealed class ObjectsCache : IObjectsCache
    {
        public ObjectsCache(DelayedJobExecuter delayedJobExecuter, CurrentTimeProvider currentTimeProvider, IComponentLogger logger, ulong maxSize, int maxCount)
        {
        }
    }
}

namespace Enterprise.Common.EkaTracer
{
    public enum EkaTraceLevel
    {
        Warning,
        Error
    }

    public enum EkaTraceLevelMappings
    {
        ToErrorsAndVerbose
    }

    public sealed class EkaTracerAdapter : IEkaTracer
    {
        public EkaTracerAdapter(IComponentLogger logger, EkaTraceLevelMappings mappings)
        {
        }
    }

    public sealed class TraceMessageAdjustmentRecord
    {
        public TraceMessageAdjustmentRecord(string message, EkaTraceLevel from, EkaTraceLevel to)
        {
        }
    }

    public sealed class TraceMessagesAdjustmentEkaTracerAdapter : IEkaTracer
    {
        public TraceMessagesAdjustmentEkaTracerAdapter(IEkaTracer tracer, TraceMessageAdjustmentRecord[] records)
        {
        }
    }
}

namespace Enterprise.Common.EkaEnviroments
{
    /// <summary>
    /// Writes each expansion to the verbose log and hands it on to the decorated environment.
    /// </summary>
    public sealed class EkaEnvironmentLoggingDecorator : IEkaEnvironment
    {
        private readonly IComponentLogger _logger;
        private readonly IEkaEnvironment _environment;

        public EkaEnvironmentLoggingDecorator(IComponentLogger logger, IEkaEnvironment environment)
        {
            _logger = logger;
            _environment = environment;
        }

        public bool ExpandEnvironmentVariable(string variableName, out string result)
        {
            var expanded = _environment.ExpandEnvironmentVariable(variableName, out result);
            _logger.WriteVerbose(expanded ? $"Expanded {variableName} to '{result}'" : $"{variableName} is not known");
            return expanded;
        }
    }
}

namespace Enterprise.Common.Cytazo
{
    /// <summary>
    /// The reputation network's environment; it knows no variable of its own.
    /// </summary>
    public class CytazoEnvironment : IEkaEnvironment
    {
        public CytazoEnvironment(KsnPathProvider pathProvider, KsnProductInfo productInfo, string productVersion, Guid installationIdentifier, string persistentQueueFilePath)
        {
        }

        public virtual bool ExpandEnvironmentVariable(string variableName, out string result)
        {
            result = null;
            return false;
        }
    }
}
