/*
 * Serializable enums for license level, update behaviour, crash-report behaviour and build type,
 * plus a flags enum that accumulates availability-check errors.
 */
using System;

using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Licensing
{
    /// <summary>
    /// Describes license level
    /// </summary>
    [Serializable]
    public enum LicenseLevel
    {
        TRIAL,
        DESIGNER,
        TEAM,
        PROFESSIONAL,
        ENTERPRISE,
        PREMIUM,
        DEPLOYMENT,

        CLIENT,
        SERVER,

        CUSTOM,
        SELLANEX,

        ACADEMIC,
        PARTNER,
    }

    [Serializable]
    public enum Update
    {
        NO,
        SILENT,
        SHOW
    }

    [Serializable]
    public enum CrashReport
    {
        /// <summary>
        /// SILENT is 0 here, whereas in Update the value 0 is NO, so the default of each enum means
        /// something different.
        /// </summary>
        SILENT,
        NO,
        CONFIRM
    }

    [Serializable]
    public enum BuildType
    {
        MINOR,

        MAJOR,

        FIX,

        BETA,

        PRIVATE
    }

    /// <summary>
    /// Describes state of an availability check
    /// </summary>
    [Flags]
    public enum IFWAvailabilityErrorCode
    {
        None = 0,
        Error_XX_wrongHash = 0x01,
        Error_XX_invalidEditionLevel = 0x02,
        Error_XX_unsignedDescriptor = 0x04,
        Error_XX_failChecking = 0x08,
        Error_XX_systemDependencyNotFound = 0x10,
        Error_XX_systemDependencyWrongVersion = 0x20,

        /// <summary>
        /// Combines the three tiering bits into 0x07. Test it with (code &amp;
        /// AnyTieringAvailabilityError) != 0: for example, wrongHash|failChecking is 0x09, which
        /// gives 0x01 and so matches, while failChecking alone gives 0.
        /// </summary>
        AnyTieringAvailabilityError = Error_XX_wrongHash | Error_XX_invalidEditionLevel | Error_XX_unsignedDescriptor,
    }
}
