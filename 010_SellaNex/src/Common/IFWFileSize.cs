using System;

namespace SellaNex.Common
{
    /// <summary>
    /// Defines a struct for read or send file size
    /// </summary>
    public struct IFWFileSize
    {
        /// <summary>
        /// Must be used when the file size is unknown.
        /// </summary>
        public static readonly IFWFileSize UNKNOWN_SIZE = -1L;

        /// <summary>
        /// The size in bytes, held as a double so that fractional sizes and the -1 UNKNOWN_SIZE
        /// sentinel both fit.
        /// </summary>
        private readonly double _innerSpeed;
        private IFWFileSize(double value)
        {
            _innerSpeed = value;
        }

        public double MB
        {
            // Binary units: 1048576 bytes gives exactly 1.0 MB.
            get { return _innerSpeed / 1024.0 / 1024.0; }
        }

        public double KB
        {
            get { return _innerSpeed / 1024.0; }
        }

        public double GB
        {
            get { return _innerSpeed / 1024.0 / 1024.0 / 1024.0; }
        }

        public double B
        {
            get { return _innerSpeed; }
        }

        /// <summary>
        /// Implements the impicit conversion from FileSize to double
        /// </summary>
        /// <param name="cs">A filezise</param>
        /// <returns>the size of the filesize</returns>
        public static implicit operator double(IFWFileSize cs)
        {
            return cs._innerSpeed;
        }

        /// <summary>
        /// Implements the impicit conversion from double to filezise
        /// </summary>
        /// <param name="cs">A size</param>
        /// <returns>the size converted in file size</returns>
        public static implicit operator IFWFileSize(double cs)
        {
            return new IFWFileSize(cs);
        }

        /// <summary>
        /// Implements the impicit conversion from FileSize to long
        /// </summary>
        /// <param name="cs">A filezise</param>
        /// <returns>the size of the filesize</returns>
        public static implicit operator long(IFWFileSize cs)
        {
            // The cast drops any fractional part: 10.7 bytes becomes 10.
            return (long)cs._innerSpeed;
        }

        /// <summary>
        /// Implements the impicit conversion from long to filezise
        /// </summary>
        /// <param name="cs">A size</param>
        /// <returns>the size converted in file size</returns>
        public static implicit operator IFWFileSize(long cs)
        {
            return new IFWFileSize(cs);
        }

        /// <summary>
        /// Implements the ToString method to be simply more readable
        /// </summary>
        /// <returns>The string value of the current size</returns>
        public override string ToString()
        {
            // Prints megabytes rounded to two places in the current culture, for example 1572864
            // bytes gives "1.5" (or "1,5").
            return ShortMB.ToString();
        }

        public double ShortMB
        {
            // UNKNOWN_SIZE rounds to 0 here (-1 / 1048576 is about -0.00000095).
            get { return Math.Round(_innerSpeed / 1024.0 / 1024.0, 2); }
        }
    }
}
