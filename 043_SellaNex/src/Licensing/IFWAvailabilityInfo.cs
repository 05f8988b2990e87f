/*
 * Holds the outcome of an availability check and merges several outcomes into one through Combine,
 * which can start from the fully available result of GetMaximumAvailability.
 */
using System;

namespace SellaNex.Licensing
{
    public class IFWAvailabilityInfo
    {
        public bool IsAvailable { get; private set; }

        public string EditionLevel { get; private set; }

        public IFWAvailabilityErrorCode Error { get; private set; }

        public string ErrorMessage { get; private set; }

        public Exception Exception { get; private set; }

        public IFWAvailabilityInfo(string editionLevel, bool isAvailable, IFWAvailabilityErrorCode error, string errorMessage, Exception exception)
        {
            Exception = exception;
            Error = error;
            ErrorMessage = errorMessage;
            IsAvailable = isAvailable;
            EditionLevel = editionLevel;
        }

        /// <summary>
        /// Null is ignored; the result is available only if both are, and error codes are merged
        /// with bitwise OR. The first exception is kept and the last non-blank message wins.
        /// </summary>
        public void Combine(IFWAvailabilityInfo info)
        {
            if (info == null)
                return;

            IsAvailable = IsAvailable && info.IsAvailable;
            EditionLevel = LicenseEditionLevel.Max(EditionLevel, info.EditionLevel);

            Error |= info.Error;

            if (Exception == null)
                Exception = info.Exception;

            if (!string.IsNullOrWhiteSpace(info.ErrorMessage))
                ErrorMessage = info.ErrorMessage;
        }

        /// <summary>
        /// Because true &amp;&amp; x equals x, combining into this value leaves availability to the
        /// other results.
        /// </summary>
        public static IFWAvailabilityInfo GetMaximumAvailability()
        {
            return new IFWAvailabilityInfo("FREE", true, IFWAvailabilityErrorCode.None, null, null);
        }
    }
}
