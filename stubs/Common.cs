// Replaces the outside assembly Enterprise.Common for this project: only the members that the
// library calls, doing that work for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Enterprise.Common
{
    public sealed class CountdownTimer
    {
        private readonly TimeSpan _timeout;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public CountdownTimer(TimeSpan timeout)
        {
            _timeout = timeout;
        }

        public bool IsElapsed => _stopwatch.Elapsed >= _timeout;

        public TimeSpan GetNonNegativeRemainingTime()
        {
            var remaining = _timeout - _stopwatch.Elapsed;
            return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
        }
    }

    public static class ExceptionHandling
    {
        /// <summary>
        /// A non-critical exception goes to the handler, whose value is returned; critical ones propagate.
        /// </summary>
        public static T CriticalExceptionSafeHandle<T>(Func<T> action, Func<Exception, T> handler)
        {
            try
            {
                return action();
            }
            catch (Exception exception) when (!IsCritical(exception))
            {
                return handler(exception);
            }
        }

        public static string ConvertToString(Exception exception)
        {
            return exception.ToString();
        }

        private static bool IsCritical(Exception exception)
        {
            return exception is OutOfMemoryException || exception is StackOverflowException ||
                   exception is ThreadAbortException || exception is AccessViolationException;
        }
    }

    public static class StreamExtensions
    {
        public static string ConvertToString(this Stream stream, Encoding encoding, bool leaveOpen)
        {
            SetStreamToProcessingSuitableState(stream);
            using (var reader = new StreamReader(stream, encoding, true, 4096, leaveOpen))
            {
                return reader.ReadToEnd();
            }
        }

        public static void SetStreamToProcessingSuitableState(this Stream stream)
        {
            stream.Position = 0;
        }
    }

    public static class StringExtensions
    {
        public static bool IsNotBlank(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }
    }

    public class InvalidEnumValueException : Exception
    {
        public InvalidEnumValueException(Enum value)
            : base($"Invalid {value.GetType().Name} value: {value}")
        {
        }
    }

    public class ContractViolationException : Exception
    {
        public ContractViolationException(string message)
            : base(message)
        {
        }
    }

    public static class Guard
    {
        public static void CheckTrue(bool condition, string message)
        {
            if (!condition)
            {
                throw new ContractViolationException(message);
            }
        }
    }

    public static class AdvancedGuard
    {
        /// <summary>
        /// Takes an anonymous object such as new { url } and names each of its null properties.
        /// </summary>
        public static void CheckValuesNotNull(object values)
        {
            var nullNames = values.GetType().GetProperties()
                .Where(property => property.GetValue(values) == null)
                .Select(property => property.Name)
                .ToArray();
            if (nullNames.Length > 0)
            {
                throw new ArgumentNullException(string.Join(", ", nullNames));
            }
        }
    }
}

namespace Enterprise.Common.Collections
{
    public interface IDisposableCollection<out T> : IEnumerable<T>, IDisposable
    {
    }

    public static class EnumerableExtensions
    {
        /// <summary>
        /// Takes every item at once; disposing the collection disposes each of them.
        /// </summary>
        public static IDisposableCollection<T> ToDisposableCollection<T>(this IEnumerable<T> items) where T : IDisposable
        {
            return new DisposableCollection<T>(items.ToList());
        }

        public static string JoinToString<T>(this IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items);
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        private sealed class DisposableCollection<T> : IDisposableCollection<T> where T : IDisposable
        {
            private readonly List<T> _items;

            public DisposableCollection(List<T> items)
            {
                _items = items;
            }

            public IEnumerator<T> GetEnumerator()
            {
                return _items.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Dispose()
            {
                _items.ForEach(item => item.Dispose());
            }
        }
    }
}

namespace Enterprise.Common.Helpers
{
    /// <summary>
    /// A mapping in which every key and every value stands once.
    /// </summary>
    public sealed class OneToOneMapper<TFrom, TTo>
    {
        private readonly Dictionary<TFrom, TTo> _map = new Dictionary<TFrom, TTo>();

        public void Add(TFrom from, TTo to)
        {
            if (_map.ContainsKey(from) || _map.ContainsValue(to))
            {
                throw new ArgumentException($"{from} or {to} is mapped already.");
            }
            _map.Add(from, to);
        }

        public TTo Map(TFrom from)
        {
            if (!_map.TryGetValue(from, out var to))
            {
                throw new KeyNotFoundException($"{from} has no mapping.");
            }
            return to;
        }
    }
}

namespace Enterprise.Common.Threading
{
    /// <summary>
    /// Marks a type as safe to use from several threads at once.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConcurrentAttribute : Attribute
    {
    }
}

namespace Enterprise.Common.Kashell
{
    public enum KashellResult
    {
        Clean,
        SuspiciousLinks,
        DetectedDangerousLinks,
        DetectedDangerousLinksHeuristics,
        DetectedDangerousLinksSource,
        DetectedDangerousLinksWithoutAction
    }
}
