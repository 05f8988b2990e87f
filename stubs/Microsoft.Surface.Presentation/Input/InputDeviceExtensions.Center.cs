// Stands in for InputDeviceExtensions.GetCenterPosition of the Microsoft Surface SDK: the centre of
// the contact area of a device.
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Surface.Presentation.Input
{
    public static partial class InputDeviceExtensions
    {
        /// <summary>
        /// Centre of the contact, relative to relativeTo: the middle of a touch's bounds, or the
        /// position of a stylus or mouse.
        /// </summary>
        public static Point GetCenterPosition(this InputDevice inputDevice, IInputElement relativeTo)
        {
            TouchDevice refTouchDevice = inputDevice as TouchDevice;
            if (refTouchDevice != null)
            {
                TouchPoint refTouchPoint = refTouchDevice.GetTouchPoint(relativeTo);
                Rect bounds = refTouchPoint.Bounds;
                return bounds.IsEmpty ? refTouchPoint.Position : new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            }
            return GetPosition(inputDevice, relativeTo);
        }
    }
}
