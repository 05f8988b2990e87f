// Stands in for Microsoft.Surface.Presentation.Input.InputElementExtensions of the Microsoft Surface
// SDK: the input devices of every kind captured by an element or its descendants.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Surface.Presentation.Input
{
    public static class InputElementExtensions
    {
        public static IEnumerable<InputDevice> GetInputDevicesCapturedWithin(this UIElement element)
        {
            List<InputDevice> lstDevices = new List<InputDevice>();
            foreach (TouchDevice refTouchDevice in element.TouchesCapturedWithin)
                lstDevices.Add(refTouchDevice);
            if (element.IsStylusCaptureWithin && Stylus.CurrentStylusDevice != null)
                lstDevices.Add(Stylus.CurrentStylusDevice);
            if (element.IsMouseCaptureWithin)
                lstDevices.Add(Mouse.PrimaryDevice);
            return lstDevices;
        }
    }
}
