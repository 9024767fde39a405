/*
 * Exposes the mail checker through an objects pool: each call goes to the base class Execute with
 * the infrastructure timeout, MailCheckingResult.Clean as the fallback value and a lambda that
 * calls the same method on the adaptee.
 */
using System;
using Enterprise.Common.Logging;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Common.Services.ServiceProcessManagement;

namespace Enterprise.Scanning.Antiphishing
{
    public sealed class AntiphishingMailCheckerAdapterForPool : TolerantToShutdownObjectsPoolAdapterBase<IAntiphishingMailChecker>, IAntiphishingMailChecker
    {
        /// <summary>
        /// One timeout for both operations, kept separate from
        /// AntiphishingMailChecker.CheckTimeout.
        /// </summary>
        private readonly TimeSpan _antiphishingInfrastructureTimeout;

        public AntiphishingMailCheckerAdapterForPool(
            IObjectsPool<IAntiphishingMailChecker> objectsPool,
            TimeSpan antiphishingInfrastructureTimeout,
            IOutprocControllerStateProvider outprocControllerStateProvider,
            ISupportInformationLogger supportInformationLogger)
            : base(objectsPool, outprocControllerStateProvider, supportInformationLogger)
        {
            _antiphishingInfrastructureTimeout = antiphishingInfrastructureTimeout;
        }

        public MailCheckingResult CheckMail(AntiphishingCheckMailParametersWithExternalExtractedMimeParts parameters)
        {
            // The parameters are captured by the lambda and passed on unchanged.
            return Execute(adaptee => adaptee.CheckMail(parameters), _antiphishingInfrastructureTimeout,
                MailCheckingResult.Clean);
        }

        public MailCheckingResult CheckJalsanorParsedMail(AntiphishingCheckMailParametersWithJalsanorExtractedMimeParts parameters)
        {
            return Execute(adaptee => adaptee.CheckJalsanorParsedMail(parameters), _antiphishingInfrastructureTimeout,
                MailCheckingResult.Clean);
        }
    }
}
