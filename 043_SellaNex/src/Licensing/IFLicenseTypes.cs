/*
 * Licensing constants: plugin identifiers, plan level names, activation states and license check
 * result codes. Nothing here performs a check; these are plain enums and constant holders.
 */
namespace SellaNex.Licensing
{
    public enum LicensePluginIds : int
    {
        Kinect = 0x01,
        GIS = 0x02,
        /// <summary>
        /// Kinect and GIS are 1 and 2, while Cryptifix is 12, so the identifiers do not form a
        /// contiguous run.
        /// </summary>
        Cryptifix = 12,
    }

    public static class PlanLevel
    {
        public const string PERPETUAL = "Perpetual";
        public const string ANNUAL = "Annual";
        public const string MONTHTOMONTH = "MonthToMonth";
    }

    public enum LicenseActivationStatus : int
    {
        TRIAL = 0,
        REGISTERED = 1,
        ACTIVATING = 2,
        MANUAL_ACTIVATION = 3,
        DISABLED = 4
    }

    public enum LicenseCheckCodes : int
    {
        /// <summary>
        /// The names carry three-digit codes, but each value is a running index: Error_101 is 1 and
        /// Error_107 is 7, then Error_202 is 8 because there is no Error_201, continuing up to
        /// Error_804 at 39.
        /// </summary>
        OK = 0,
        Error_101 = 1,
        Error_102 = 2,
        Error_103 = 3,
        Error_104 = 4,
        Error_105 = 5,
        Error_106 = 6,
        Error_107 = 7,
        Error_202 = 8,
        Error_203 = 9,
        Error_204 = 10,
        Error_205 = 11,
        Error_206 = 12,
        Error_207 = 13,
        Error_208 = 14,
        Error_209 = 15,
        Error_210 = 16,
        Error_211 = 17,
        Error_212 = 18,
        Error_213 = 19,
        Error_214 = 20,
        Error_301 = 21,
        Error_302 = 22,
        Error_303 = 23,
        Error_304 = 24,
        Error_305 = 25,
        Error_306 = 26,
        Error_307 = 27,
        Error_308 = 28,
        Error_402 = 29,
        Error_501 = 30,
        Error_502 = 31,
        Error_503 = 32,
        Error_504 = 33,
        Error_601 = 34,
        Error_602 = 35,
        Error_801 = 36,
        Error_802 = 37,
        Error_803 = 38,
        Error_804 = 39,
        /// <summary>
        /// Error_Other is pinned at 40, and the members after it have no explicit values, so they
        /// continue from 41: SERVER_ERROR is 41, LOCAL_ERROR 42, up to WRONG_LICENSE_MODE_USED at
        /// 65. Inserting a member anywhere above shifts every later value.
        /// </summary>
        Error_Other = 40,
        /// <summary>
        /// Answers of the floating-licence checks.
        /// </summary>
        SERVER_ERROR,
        LOCAL_ERROR,
        NO_INTERNET_CONNECTION,
        LICENSE_NOT_ENOUGH_AVAILABLE,
        LICENSE_OFFLINE_PERIOD_ENDED,
        LICENSE_FLOATING_AWAY_FROM_HOST,
        LICENSE_OFFLINE_TOO_OLD,
        LICENSE_HAS_EXPIRED,
        LICENSE_NOT_ACTIVATED_YET,
        LICENSE_IS_INVALID,
        LICENSE_IS_BANNED,
        MACHINE_HAS_EXCEEDED_ACTIVATION_LIMIT,
        LICENSE_REACHED_TRIAL_USAGE_LIMIT,
        MEDIA_NOT_ACTIVATED_YET,
        MEDIA_UNINSTALLED,
        MEDIA_HAS_EXPIRED,
        EXPERIENCE_INVALID,
        EXPERIENCE_MAX_USAGE_REACHED,
        EXPERIENCE_NOT_ACTIVATED_YET,
        EXPERIENCE_HAS_EXPIRED,
        LICENSE_NOT_PORTABLE,
        COMPOSER_LICENSE_ISSUE,
        MACHINE_CODE_ERROR,
        IFS_CONNECTION_ERROR,
        WRONG_LICENSE_MODE_USED
    }
}
