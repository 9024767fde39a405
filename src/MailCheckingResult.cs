/*
 * Top-level data-contract result for a mail that combines the MIME-parts result with the subject
 * result; Clean composes the two Clean instances.
 */
using System;
using System.Runtime.Serialization;

namespace Enterprise.Scanning.Antiphishing
{
    [DataContract]
    public sealed class MailCheckingResult
    {
        public MailCheckingResult(CumulativeMimePartsCheckingResult mimePartsCheckingResult, CumulativeSubjectCheckingResult subjectCheckingResult)
        {
            MimePartsCheckingResult = mimePartsCheckingResult;
            SubjectCheckingResult = subjectCheckingResult;
        }

        [DataMember]
        public CumulativeMimePartsCheckingResult MimePartsCheckingResult { get; private set; }

        [DataMember]
        public CumulativeSubjectCheckingResult SubjectCheckingResult { get; private set; }

        public override string ToString()
        {
            // Either part may be null, and a null part contributes an empty line; a newline
            // separates the two parts.
            return MimePartsCheckingResult?.ToString() + Environment.NewLine + SubjectCheckingResult?.ToString();
        }

        public static readonly MailCheckingResult Clean = new MailCheckingResult(CumulativeMimePartsCheckingResult.Clean, CumulativeSubjectCheckingResult.Clean);
    }
}
