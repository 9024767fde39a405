// Replaces the outside assemblies Enterprise.Common.Ksn and Enterprise.AI.Interfaces for this
// project: the reputation network's plain types, each interface with a class a caller can hand in.
using System;

namespace Enterprise.Common.Ksn
{
    public static class TestProductFailuresCreator
    {
        /// <summary>
        /// Throws when the environment variable PRODUCT_TEST_MODE is 1, read at each call.
        /// </summary>
        public static void CreateFailureOnRequestIfTestModeIsOn()
        {
            if (Environment.GetEnvironmentVariable("PRODUCT_TEST_MODE") == "1")
            {
                throw new InvalidOperationException("The failure was requested in test mode.");
            }
        }
    }

    public sealed class KsnProductInfo
    {
    }

    public sealed class KsnPathProvider
    {
        public KsnPathProvider(string folder)
        {
        }
    }

    public interface IKsnStateChangeNotifier
    {
    }

    public sealed class KsnStateChangeNotifier : IKsnStateChangeNotifier
    {
    }

    public sealed class KsnStateChangeHandler
    {
        public KsnStateChangeHandler(string name, IKsnStateChangeNotifier notifier)
        {
        }
    }
}

namespace Enterprise.AI.Interfaces
{
    public interface IKsnStatisticsPermissionChecker
    {
    }

    public sealed class KsnStatisticsPermissionChecker : IKsnStatisticsPermissionChecker
    {
    }
}
