using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SellaNex.MGRE.Gestures
{
    /// <summary>
    /// Helper for the property in the designer.
    /// </summary>
    internal class PropertyHelper
    {
        #region Public members

        /// <summary>
        /// Creates a handle to a device context.
        /// </summary>
        /// <param name="lpszDriver"></param>
        /// <param name="lpszDeviceName"></param>
        /// <param name="lpszOutput"></param>
        /// <param name="devMode"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll", EntryPoint = "CreateDC", CharSet = CharSet.Auto)]
        public static extern DCSafeHandle IntCreateDC(string lpszDriver, string lpszDeviceName, string lpszOutput, IntPtr devMode);

        /// <summary>
        /// Deletes a device context (DC) (IMPORTED).
        /// </summary>
        /// <param name="hDC"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern bool DeleteDC(IntPtr hDC);

        #endregion

        #region Private members

        /// <summary>
        /// Retrieves device-specific information for the specified device (IMPORETD).
        /// </summary>
        /// <param name="hdc"></param>
        /// <param name="nCapIndex"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(DCSafeHandle hdc, int nCapIndex);

        /// <summary>
        /// GetDeviceCaps indices for horizontal and vertical logical pixels per inch.
        /// </summary>
        private const int DEVICE_CAP_DPI_X_AXIS = 88;
        private const int DEVICE_CAP_DPI_Y_AXIS = 144;
        private const double INCH_TO_CENTIMETER = 2.54;
        /// <summary>
        /// 1 / 2.54, used to go from centimetres to inches before multiplying by DPI.
        /// </summary>
        private const double CENTIMETER_TO_INCH = 0.393700787;

        private static int s_nPixelsPerInchX;
        private static int s_nPixelsPerInchY;

        internal sealed class DCSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            /// <summary>
            /// Passing true makes the handle owned, so ReleaseHandle deletes the DC when disposed.
            /// </summary>
            private DCSafeHandle() : base(true) { }

            public static DCSafeHandle CreateDC(string lpszDriver)
            {
                return PropertyHelper.IntCreateDC(lpszDriver, null, null, IntPtr.Zero);
            }

            protected override bool ReleaseHandle()
            {
                return PropertyHelper.DeleteDC(handle);
            }
        }

        #endregion

        static PropertyHelper()
        {
            // DPI is read once per process; later display DPI changes are not picked up.
            InitDevicePixelsPerInch();
        }

        /// <summary>
        /// Converts a centimeter measure to a pixel measure.
        /// </summary>
        /// <param name="dCentimeters"></param>
        /// <returns></returns>
        public static double ConvertCentimetersToPixels(double dCentimeters)
        {
            double dPixels;
            // The extreme values act as "no limit" markers and are returned unconverted so they
            // keep that meaning.
            if ((dCentimeters == double.MaxValue) || (dCentimeters == double.MinValue))
            {
                dPixels = dCentimeters;
            }
            else
            {
                // Only the X axis DPI is used, e.g. 2 cm * 0.3937 * 96 = about 75.6 pixels.
                dPixels = dCentimeters * CENTIMETER_TO_INCH * s_nPixelsPerInchX;
            }

            return dPixels;
        }

        /// <summary>
        /// Initializes the number of DPI per inch for X and Y axis.
        /// </summary>
        private static void InitDevicePixelsPerInch()
        {
            using (DCSafeHandle hdc = DCSafeHandle.CreateDC("DISPLAY"))
            {
                // If the display DC cannot be created, both axes fall back to 96 DPI.
                if (!hdc.IsInvalid)
                {
                    s_nPixelsPerInchX = GetDeviceCaps(hdc, DEVICE_CAP_DPI_X_AXIS);
                    s_nPixelsPerInchY = GetDeviceCaps(hdc, DEVICE_CAP_DPI_Y_AXIS);
                }
                else
                {
                    // In case of we cannot resolve DPI information from the driver
                    // Set it to default 96 DPI
                    s_nPixelsPerInchX = 96;
                    s_nPixelsPerInchY = 96;
                }
            }
        }
    }
}
