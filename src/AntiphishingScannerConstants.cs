/*
 * UTF-8 as the single text encoding; Program decodes each part's bytes with it.
 */
using System.Text;

namespace Enterprise.Scanning.Antiphishing
{
    public static class AntiphishingScannerConstants
    {
        public static readonly Encoding Encoding = Encoding.UTF8;
    }
}
