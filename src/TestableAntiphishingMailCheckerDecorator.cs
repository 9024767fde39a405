/*
 * Wraps another IAntiphishingMailChecker and forwards both calls to it unchanged after a test
 * hook. The hook looks for the marker ap_error in the mail subject and, when it is found, calls
 * TestProductFailuresCreator to create a failure if test mode is on. The hook runs before
 * delegation, so if it throws, the decorated check is never reached.
 */
using Enterprise.Common.Ksn;

namespace Enterprise.Scanning.Antiphishing
{
    /// <summary>
    /// Designed to simulate antiphishing mail checker faults requested by tests.
    /// For example: send mail with a subject that contains "ap_error"
    /// </summary>
    public class TestableAntiphishingMailCheckerDecorator : IAntiphishingMailChecker
    {
        private readonly IAntiphishingMailChecker _decoratedAntiphishingMailChecker;

        public TestableAntiphishingMailCheckerDecorator(IAntiphishingMailChecker decoratedAntiphishingMailChecker)
        {
            _decoratedAntiphishingMailChecker = decoratedAntiphishingMailChecker;
        }

        public MailCheckingResult CheckMail(AntiphishingCheckMailParametersWithExternalExtractedMimeParts parameters)
        {
            AddTestBehaviour(parameters.AntiphishingCheckMailParameters);

            return _decoratedAntiphishingMailChecker.CheckMail(parameters);
        }

        public MailCheckingResult CheckJalsanorParsedMail(AntiphishingCheckMailParametersWithJalsanorExtractedMimeParts parameters)
        {
            AddTestBehaviour(parameters.AntiphishingCheckMailParameters);

            return _decoratedAntiphishingMailChecker.CheckJalsanorParsedMail(parameters);
        }

        private void AddTestBehaviour(AntiphishingCheckMailParameters parameters)
        {
            // Case-sensitive substring match anywhere in the subject; a null subject throws a
            // NullReferenceException here.
            if (parameters.Subject.Contains("ap_error"))
            {
                TestProductFailuresCreator.CreateFailureOnRequestIfTestModeIsOn();
            }
        }
    }
}
