/*
 * Data-contract result for the subject line that holds two per-URL lists, one from the phishing
 * check and one from the Wmuf check; Clean is a shared instance with both lists empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Enterprise.Common;
using Enterprise.Common.Collections;

namespace Enterprise.Scanning.Antiphishing
{
    [DataContract]
    public sealed class CumulativeSubjectCheckingResult
    {
        public CumulativeSubjectCheckingResult(IEnumerable<CheckedUrl> phishingCheckingResult, IEnumerable<CheckedUrl> wmufCheckingResult)
        {
            // Both sequences are turned into new arrays, so the result does not depend on the
            // caller's enumerables.
            PhishingCheckingResult = phishingCheckingResult.ToArray();
            WmufCheckingResult = wmufCheckingResult.ToArray();
        }

        [DataMember]
        public CheckedUrl[] PhishingCheckingResult { get; private set; }

        [DataMember]
        public CheckedUrl[] WmufCheckingResult { get; private set; }

        public override string ToString()
        {
            return PhishingCheckingResult?.JoinToString("; ") + Environment.NewLine + WmufCheckingResult.JoinToString("; ");
        }

        public static readonly CumulativeSubjectCheckingResult Clean = new CumulativeSubjectCheckingResult(Enumerable.Empty<CheckedUrl>(), Enumerable.Empty<CheckedUrl>());
    }
}
