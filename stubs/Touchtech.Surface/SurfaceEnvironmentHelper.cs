// Stands in for Touchtech.Surface.SurfaceEnvironmentHelper of the Touchtech.Surface library, which
// tells whether the program runs on Microsoft Surface (PixelSense) hardware. No such hardware is
// reachable here, so the machine is never one.
namespace Touchtech.Surface
{
    public static class SurfaceEnvironmentHelper
    {
        /// <summary>
        /// True on Surface hardware; false here.
        /// </summary>
        public static bool IsRunningOnSurfaceHardware
        {
            get { return false; }
        }

        /// <summary>
        /// Turns off the Surface input layer when not on Surface hardware, so the program takes
        /// plain mouse/touch input. No Surface input layer is present here, so nothing is suppressed
        /// and it returns false.
        /// </summary>
        public static bool TrySuppressSurfaceInputOnNonSurfaceHardware()
        {
            return false;
        }
    }
}
