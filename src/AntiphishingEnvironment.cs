/*
 * Supplies the antiphishing engine with its environment, answering one variable itself, "%Bases%",
 * with the folder given to the constructor and sending every other name to CytazoEnvironment.
 */
using System;
using Enterprise.Common.Cytazo;
using Enterprise.Common.Ksn;

namespace Enterprise.Scanning.Antiphishing
{
    public sealed class AntiphishingEnvironment : CytazoEnvironment
    {
        private readonly string _basesFolder;

        public AntiphishingEnvironment(
            string basesFolder,
            KsnPathProvider cytazoPathProvider, 
            KsnProductInfo cytazoProductInfo, 
            string productVersion, 
            Guid installationIdentifier,
            string persistentQueueFilePath)
            : base(
                  cytazoPathProvider, 
                  cytazoProductInfo, 
                  productVersion, 
                  installationIdentifier, 
                  persistentQueueFilePath)
        {
            _basesFolder = basesFolder;
        }

        public override bool ExpandEnvironmentVariable(string variableName, out string result)
        {
            // The match is exact and case-sensitive, percent signs included, so "%bases%" or
            // "Bases" falls through to the base class.
            if (variableName == "%Bases%")
            {
                result = _basesFolder;
                return true;
            }

            return base.ExpandEnvironmentVariable(variableName, out result);
        }
    }
}
