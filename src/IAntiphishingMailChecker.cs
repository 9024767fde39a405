/*
 * WCF service contract for checking a mail for phishing; the two operations differ only in whether
 * the MIME parts were extracted externally or by Jalsanor, and both return a MailCheckingResult.
 */
using System.ServiceModel;

namespace Enterprise.Scanning.Antiphishing
{
    [ServiceContract]
    public interface IAntiphishingMailChecker
    {
        [OperationContract]
        MailCheckingResult CheckMail(AntiphishingCheckMailParametersWithExternalExtractedMimeParts parameters);

        [OperationContract]
        MailCheckingResult CheckJalsanorParsedMail(AntiphishingCheckMailParametersWithJalsanorExtractedMimeParts parameters);
    }
}
