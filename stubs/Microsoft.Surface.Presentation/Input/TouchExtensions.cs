// Stands in for Microsoft.Surface.Presentation.Input.TouchExtensions of the Microsoft Surface SDK:
// the contact data (orientation, shape, tag) that Surface hardware adds to WPF input devices.
// No Surface hardware is reachable here, so no device carries such data: contacts have no
// orientation, no ellipse and no tag.
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Microsoft.Surface.Presentation.Input
{
    public static partial class TouchExtensions
    {
        /// <summary>
        /// Orientation of the contact in degrees, relative to relativeTo.
        /// </summary>
        public static double GetOrientation(this InputDevice inputDevice, IInputElement relativeTo)
        {
            return 0.0;
        }

        /// <summary>
        /// Position of the contact relative to relativeTo, as InputDeviceExtensions gives it (a plain
        /// static call, so that extension calls on InputDevice stay unambiguous).
        /// </summary>
        public static Point GetPosition(InputDevice inputDevice, IInputElement relativeTo)
        {
            return InputDeviceExtensions.GetPosition(inputDevice, relativeTo);
        }

        /// <summary>
        /// Ellipse that fits the contact, relative to relativeTo; null when the device reports no
        /// contact shape.
        /// </summary>
        public static Ellipse GetEllipse(this InputDevice inputDevice, IInputElement relativeTo)
        {
            return null;
        }

        /// <summary>
        /// Tag placed on the device; TagData.None for a finger, a blob, a mouse or a stylus.
        /// </summary>
        public static TagData GetTagData(this InputDevice inputDevice)
        {
            return TagData.None;
        }
    }
}
