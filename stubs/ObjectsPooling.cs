// Replaces the outside assemblies Enterprise.Common.Patterns.ObjectsPooling and
// Enterprise.Common.Services.ServiceProcessManagement for this project.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Enterprise.Common.Logging;
using Enterprise.Common.Services.ServiceProcessManagement;

namespace Enterprise.Common.Patterns.ObjectsPooling
{
    public interface IObjectsPool<T>
    {
        bool TryTake(TimeSpan timeout, out T item);
        void Return(T item);
    }

    /// <summary>
    /// Lends at most size objects at once, building them with the factory as they are first needed.
    /// </summary>
    public sealed class ObjectsPool<T> : IObjectsPool<T>
    {
        private readonly Func<T> _factory;
        private readonly SemaphoreSlim _available;
        private readonly ConcurrentBag<T> _idle = new ConcurrentBag<T>();

        public ObjectsPool(Func<T> factory, int size)
        {
            _factory = factory;
            _available = new SemaphoreSlim(size, size);
        }

        public bool TryTake(TimeSpan timeout, out T item)
        {
            item = default(T);
            if (!_available.Wait(timeout))
            {
                return false;
            }
            if (!_idle.TryTake(out item))
            {
                item = _factory();
            }
            return true;
        }

        public void Return(T item)
        {
            _idle.Add(item);
            _available.Release();
        }
    }

    public abstract class TolerantToShutdownObjectsPoolAdapterBase<T>
    {
        private readonly IObjectsPool<T> _objectsPool;
        private readonly IOutprocControllerStateProvider _stateProvider;
        private readonly ISupportInformationLogger _supportInformationLogger;

        protected TolerantToShutdownObjectsPoolAdapterBase(IObjectsPool<T> objectsPool, IOutprocControllerStateProvider stateProvider, ISupportInformationLogger supportInformationLogger)
        {
            _objectsPool = objectsPool;
            _stateProvider = stateProvider;
            _supportInformationLogger = supportInformationLogger;
        }

        /// <summary>
        /// Makes the call on a pooled object, waiting at most timeout for one; while the service shuts
        /// down no call is made and valueOnShutdown is returned.
        /// </summary>
        protected TResult Execute<TResult>(Func<T, TResult> call, TimeSpan timeout, TResult valueOnShutdown)
        {
            if (_stateProvider.IsShuttingDown)
            {
                _supportInformationLogger.Log($"The service is shutting down: no call to {typeof(T).Name} is made.");
                return valueOnShutdown;
            }
            if (!_objectsPool.TryTake(timeout, out var item))
            {
                throw new TimeoutException($"No {typeof(T).Name} was free within {timeout}.");
            }
            try
            {
                return call(item);
            }
            finally
            {
                _objectsPool.Return(item);
            }
        }
    }
}

namespace Enterprise.Common.Services.ServiceProcessManagement
{
    public interface IOutprocControllerStateProvider
    {
        bool IsShuttingDown { get; }
    }

    public sealed class OutprocControllerStateProvider : IOutprocControllerStateProvider
    {
        public bool IsShuttingDown { get; set; }
    }
}
