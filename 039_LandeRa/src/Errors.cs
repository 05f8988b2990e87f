/*
 * Builds the ExperienceException objects the experience client throws, from a numeric code. Both
 * Get overloads go through the same Messages table for the text and through Title for the heading,
 * so a named Error and its bare number give identical exceptions. Codes with no Error member, such
 * as the 63xx publishing codes, can still be raised through Get(int).
 */
using System;
using System.Collections.Generic;

namespace LandeRa
{
    /// <summary>
    /// The errors of the experience client, as ExperienceException with code, title and message.
    /// The hundreds tell the operation: 60 open, 61 close, 62 configuration, 63 publish, 64
    /// download, 65 publishing status, 66 publish check, 67 lock, 68 experience file, 69 path
    /// length; xx99 is the unexpected error of that operation.
    /// </summary>
    public static class Errors
    {
        /// <summary>
        /// Every member has an entry in Messages, so getting one of these never ends on the
        /// fallback text; the enum covers only part of the table.
        /// </summary>
        public enum Error
        {
            ExperienceOpenFailed = 6001,
            UrlForbbiden = 6002,
            Other = 6099,
            ExperienceCloseFailed = 6100,
            ExperienceCloseFailedForbidden = 6101,
            ExperienceCloseFailedOther = 6199,
            ExperienceConfigurationRequestFailed = 6200,
            ExperienceConfigurationRequestFailedOther = 6299,
            ExperienceDownloadFailed = 6430,
            UrlNotFound = 6431,
            ExperienceDownloadFailedForbidden = 6432,
            ExperienceDownloadFailedOther = 6439,
            ExperienceGetStatusFailed = 6500,
            ExperienceGetStatusFailedForbidden = 6501,
            ExperienceGetStatusFailedOther = 6599,
            ExperienceLockStatusFailed = 6700,
            ExperienceLockStatusFailedForbidden = 6701,
            ExperienceLockStatusFailedOther = 6799,
            ManifestCreation = 6800,
            ManifestExtractionFailed = 6801,
            ExperienceLoadFailed = 6802,
            FileLoadingError = 6803,
            FileNamePathTooLong = 6901,
            FileReadPathTooLong = 6902
        }

        /// <summary>
        /// Keyed by the plain number, so codes with no Error member still get their own text; a
        /// code missing here ends up as "Unexpected error" in Get.
        /// </summary>
        static readonly Dictionary<int, string> Messages = new Dictionary<int, string>
        {
            { 6000, "The experience is already open." },
            { 6001, "The sharing server could not be reached." },
            { 6002, "The sharing server refused the request." },
            { 6099, "The request to the sharing server failed." },
            { 6100, "The sharing server could not be reached to close the experience." },
            { 6101, "The sharing server refused to close the experience." },
            { 6199, "The experience could not be closed." },
            { 6200, "The sharing server could not be reached to get its configuration." },
            { 6299, "The configuration of the sharing server could not be read." },
            { 6300, "A file to publish was not found" },
            { 6301, "The experience file could not be loaded" },
            { 6302, "The experience file could not be read" },
            { 6303, "The experience was made with a composer older than 4.1 and cannot be published" },
            { 6304, "The sharing server could not be reached during the publishing." },
            { 6305, "The sharing server refused a file of the experience." },
            { 6306, "A file of the experience could not be sent." },
            { 6307, "Files of the experience are missing" },
            { 6308, "The private storage could not be opened" },
            { 6310, "The snapshot could not be sent to the sharing server" },
            { 6311, "A file of the experience could not be read" },
            { 6313, "The private storage reported an error" },
            { 6320, "The archive of small files could not be made" },
            { 6399, "The experience could not be published" },
            { 6400, "The experience could not be loaded from the server" },
            { 6401, "Access to the experience was refused" },
            { 6402, "The experience was made with a composer older than 4.1 and cannot be downloaded." },
            { 6403, "The sharing server could not be reached during the download." },
            { 6404, "The sharing server refused a file of the experience." },
            { 6405, "A file of the experience could not be downloaded" },
            { 6407, "A file of the experience is missing on the server" },
            { 6408, "The private storage could not be opened" },
            { 6413, "The private storage reported an error" },
            { 6420, "The archives of the experience could not be extracted." },
            { 6430, "The sharing server could not be reached to download the experience." },
            { 6431, "The experience was not found on the server" },
            { 6432, "The sharing server refused the download of the experience." },
            { 6439, "The experience could not be downloaded from the server." },
            { 6499, "The experience could not be downloaded" },
            { 6500, "The sharing server could not be reached to get the publishing status." },
            { 6501, "The sharing server refused to give the publishing status." },
            { 6599, "The publishing status could not be read." },
            { 6666, "The experience file changed during the publishing" },
            { 6700, "The sharing server could not be reached to lock the experience." },
            { 6701, "The sharing server refused to lock the experience." },
            { 6799, "The experience could not be locked." },
            { 6800, "The list of files of the experience could not be made." },
            { 6801, "The experience description could not be read." },
            { 6802, "The experience could not be loaded." },
            { 6803, "The experience file could not be loaded." },
            { 6900, "A path of the experience is too long" },
            { 6901, "A file name of the experience makes a path that is too long" },
            { 6902, "The path of the experience file is too long" }
        };

        /// <summary>
        /// Integer division drops the last two digits, so 6432 gives 64 and "Download Error", and
        /// 6666 gives 66 and "Publishing Error".
        /// </summary>
        static string Title(int code)
        {
            // Codes 68xx, 69xx and any number outside 60 to 67 fall to the default heading, even
            // when Messages knows them.
            switch (code / 100)
            {
                case 60: return "Open Error";
                case 61: return "Close Error";
                case 62: return "Configuration Error";
                case 63:
                case 65:
                case 66: return "Publishing Error";
                case 64: return "Download Error";
                case 67: return "Lock Error";
                default: return "Experience Error";
            }
        }

        /// <summary>
        /// Casts to the number and delegates, so the result is the same as Get(6431) for
        /// UrlNotFound.
        /// </summary>
        public static ExperienceException Get(Error error, string detail = null, Exception inner = null, object data = null)
        {
            return Get((int)error, detail, inner, data);
        }

        /// <summary>
        /// The detail goes after the message: as given when it starts with ':' (callers pass
        /// ": name"), else after ": ". Data travels in ErrorData, e.g. the Uris of missing files.
        /// </summary>
        public static ExperienceException Get(int code, string detail = null, Exception inner = null, object data = null)
        {
            // Example: Get(6431, "exp.ifx") gives "The experience was not found on the server:
            // exp.ifx" with title "Download Error"; an unlisted 6998 gives "Unexpected error" with
            // title "Experience Error".
            string message;
            if (!Messages.TryGetValue(code, out message))
            {
                message = "Unexpected error";
            }
            // A null or empty detail leaves the table text unchanged.
            if (!String.IsNullOrEmpty(detail))
            {
                message += detail.StartsWith(":") ? detail : ": " + detail;
            }
            // The same text serves as both the Exception message and ErrorMessage; ErrorCode is
            // the number as a string, e.g. "6431".
            return new ExperienceException(message, inner)
            {
                ErrorCode = code.ToString(),
                ErrorTitle = Title(code),
                ErrorMessage = message,
                ErrorData = data
            };
        }
    }
}
