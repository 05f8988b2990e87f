// Stands in for Wrapper.Windows.RawInput.RawDevice of the Wrapper.Windows.RawInput library: the
// registration of HID usages with Windows Raw Input and the event that hands on their reports.
// No raw input device is reachable here: registrations are kept, and RawInput is raised by no
// device.
using System;
using System.Collections.Generic;

namespace Wrapper.Windows.RawInput
{
    public static class RawDevice
    {
        private static readonly List<KeyValuePair<int, int>> s_lstRegisteredUsages = new List<KeyValuePair<int, int>>();

        /// <summary>
        /// Raised for each report of a registered device.
        /// </summary>
        public static event EventHandler<RawInputEventArgs> RawInput;

        /// <summary>
        /// Registers the devices of a HID usage page and usage.
        /// </summary>
        public static void RegisterRawDevices(int nUsagePage, int nUsage)
        {
            lock (s_lstRegisteredUsages)
            {
                s_lstRegisteredUsages.Add(new KeyValuePair<int, int>(nUsagePage, nUsage));
            }
        }

        /// <summary>
        /// Removes a registration made by RegisterRawDevices.
        /// </summary>
        public static void UnregisterRawDevices(int nUsagePage, int nUsage)
        {
            lock (s_lstRegisteredUsages)
            {
                s_lstRegisteredUsages.Remove(new KeyValuePair<int, int>(nUsagePage, nUsage));
            }
        }
    }
}
