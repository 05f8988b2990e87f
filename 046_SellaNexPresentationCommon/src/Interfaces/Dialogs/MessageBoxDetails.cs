/*
 * Formats diagnostic details for an error dialog as text. ToString writes, in order: an optional
 * error number, the edition and product version, the licence holder and id, optional project
 * information, and the full exception. Blank lines separate the blocks, and licence data is read
 * from the shared licence service.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using SellaNex.Licensing;

namespace SellaNex.Presentation.Common.Interfaces.Dialogs
{
    public class MessageBoxDetails
    {
        #region Constants
        /// <summary>
        /// Finds the first run of digits anywhere in the code; the case option has no effect on
        /// digits.
        /// </summary>
        protected static Regex ErrorCodeRegex = new Regex(@"(\d+)", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        #endregion

        #region Properties
        public string ErrorCode { get; set; }

        public Exception Exception { get; set; }

        public string ProjectFilePath { get; set; }

        public string ProjectEditionLevel { get; set; }

        public bool IsUrlSharedProject { get; set; }
        #endregion

        #region Methods

        public override string ToString()
        {
            var details = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(ErrorCode))
            {
                // Only digits are kept: "E-1042x" becomes "Error 1042", and a code with no digits
                // writes nothing.
                Match errorCodeMatch = ErrorCodeRegex.Match(ErrorCode);  
                if(errorCodeMatch.Success)
                {
                    details.Append("Error ");
                    details.AppendLine(errorCodeMatch.Value);
                    details.AppendLine();
                }
            }

            string editionLevel = LicenseEditionLevel.GetLicenseEditionFormatted(IFWLicenseService.Instance.EditionLevel);
            if (!string.IsNullOrWhiteSpace(editionLevel))
            {
                details.AppendLine(editionLevel + " Edition");
            }
            //version
            details.AppendLine("Version " + global::SellaNex.Common.IFWApplicationDetails.ProductVersion);
            details.AppendLine();

            // The customer email is left out for projects shared by URL; the licence id line below
            // is always written.
            if (!IsUrlSharedProject)
            {
                details.AppendLine("Licensed to " + IFWLicenseService.Instance.CustomerEmail);
            }
            details.AppendLine(IFWLicenseService.Instance.GetDisplayableLicenseId());
            details.AppendLine();

            // The project block, with its trailing blank line, appears only if a path or an
            // edition level is set. The path itself is still hidden for URL-shared projects.
            if (!string.IsNullOrWhiteSpace(ProjectFilePath) || !string.IsNullOrWhiteSpace(ProjectEditionLevel))
            {
                if (!string.IsNullOrWhiteSpace(ProjectFilePath) && !IsUrlSharedProject)
                {
                    details.AppendLine("Project file: " + ProjectFilePath);
                }
                if (!string.IsNullOrWhiteSpace(ProjectEditionLevel))
                {
                    details.AppendLine("Generated with " + LicenseEditionLevel.GetLicenseEditionFormatted(ProjectEditionLevel) + " Edition");
                }
                details.AppendLine();
            }

            if(Exception != null)
            {
                details.AppendLine();
                details.Append("Exception: ");
                // Exception.ToString includes the type, the message and the stack trace.
                details.AppendLine(Exception.ToString());
                details.AppendLine();
            }
            return details.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Id and text for an optional checkbox in a message box; DoNotShowAgainMessage is ready-made
    /// text for it.
    /// </summary>
    public class MessageBoxCheckBoxInfos
    {
        #region Constants

        public const string DoNotShowAgainMessage = "Don't show again.";

        #endregion

        #region Properties
        public string CheckBoxId { get; set; }

        public string CheckBoxMessage { get; set; }
        #endregion
    }
}
