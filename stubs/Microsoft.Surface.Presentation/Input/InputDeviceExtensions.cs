// Stands in for Microsoft.Surface.Presentation.Input.InputDeviceExtensions of the Microsoft Surface
// SDK: the position of any WPF input device (touch, stylus or mouse) through one call.
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Surface.Presentation.Input
{
    public static partial class InputDeviceExtensions
    {
        /// <summary>
        /// Position of the device relative to relativeTo (to the root of its window when null).
        /// </summary>
        public static Point GetPosition(this InputDevice inputDevice, IInputElement relativeTo)
        {
            TouchDevice refTouchDevice = inputDevice as TouchDevice;
            if (refTouchDevice != null)
            {
                return refTouchDevice.GetTouchPoint(relativeTo).Position;
            }

            StylusDevice refStylusDevice = inputDevice as StylusDevice;
            if (refStylusDevice != null)
            {
                return refStylusDevice.GetPosition(relativeTo);
            }

            // The mouse, and any other device, is placed where the mouse is.
            return Mouse.GetPosition(relativeTo);
        }
    }
}
