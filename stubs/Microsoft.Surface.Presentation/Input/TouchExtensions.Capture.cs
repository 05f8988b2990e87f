// Stands in for the capture members of Microsoft.Surface.Presentation.Input.TouchExtensions of the
// Microsoft Surface SDK: capture of any WPF input device (touch, stylus or mouse) through one call.
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Surface.Presentation.Input
{
    public static partial class TouchExtensions
    {
        /// <summary>
        /// Captures the device to element; a null element releases the capture.
        /// </summary>
        public static bool Capture(this InputDevice inputDevice, IInputElement element)
        {
            TouchDevice refTouchDevice = inputDevice as TouchDevice;
            if (refTouchDevice != null)
                return refTouchDevice.Capture(element);

            StylusDevice refStylusDevice = inputDevice as StylusDevice;
            if (refStylusDevice != null)
                return refStylusDevice.Capture(element);

            MouseDevice refMouseDevice = inputDevice as MouseDevice;
            if (refMouseDevice != null)
                return refMouseDevice.Capture(element);

            return false;
        }

        /// <summary>
        /// The element that holds the capture of the device, null when none does.
        /// </summary>
        public static IInputElement GetCaptured(this InputDevice inputDevice)
        {
            TouchDevice refTouchDevice = inputDevice as TouchDevice;
            if (refTouchDevice != null)
                return refTouchDevice.Captured;

            StylusDevice refStylusDevice = inputDevice as StylusDevice;
            if (refStylusDevice != null)
                return refStylusDevice.Captured;

            MouseDevice refMouseDevice = inputDevice as MouseDevice;
            if (refMouseDevice != null)
                return refMouseDevice.Captured;

            return null;
        }
    }
}
