/*
 * Holds a license check outcome: a return code with an optional error message, title and
 * exception, settable only inside the assembly.
 */
using System;
using SellaNex.Licensing;

namespace SellaNex.Licensing
{
    public class IFWLicenseCheckResult
    {
        public LicenseCheckCodes ReturnCode { get; internal set; }

        public string ErrorMessage { get; internal set; }

        public string ErrorTitle { get; internal set; }

        public Exception ErrorException { get; internal set; }
    }
}
