// Stands in for InputDeviceExtensions.GetUserData/SetUserData of the Microsoft Surface SDK: data kept
// per input device under a key, for as long as the device lives.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Microsoft.Surface.Presentation.Input
{
    public static partial class InputDeviceExtensions
    {
        private static readonly ConditionalWeakTable<InputDevice, Dictionary<object, object>> s_userData = new ConditionalWeakTable<InputDevice, Dictionary<object, object>>();

        /// <summary>
        /// The data stored for the device under key, or null if none.
        /// </summary>
        public static object GetUserData(this InputDevice inputDevice, object key)
        {
            object data;
            s_userData.GetOrCreateValue(inputDevice).TryGetValue(key, out data);
            return data;
        }

        /// <summary>
        /// Stores data for the device under key, replacing what was there.
        /// </summary>
        public static void SetUserData(this InputDevice inputDevice, object key, object data)
        {
            s_userData.GetOrCreateValue(inputDevice)[key] = data;
        }
    }
}
