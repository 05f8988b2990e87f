/*
 * Turns off WPF stylus input by reaching into the input manager's non-public stylus logic and
 * removing every tablet device it lists. It reports whether that succeeded. The provider calls
 * DisableStylusSupport on the window's dispatcher when the first 3M device connects. On Windows 7
 * or later, if the call returned false, it retries on each rendering frame until the call succeeds
 * or the attempt limit is passed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;

namespace IFWTouchExtensions.PluginMGRE
{
    public class Win32API
    {
        #region defaults

        /// <summary>
        /// The flag values are distinct bits, so they can be OR'd together into one mask.
        /// </summary>
        private const int WM_TABLET_QUERYSYSTEMGESTURESTATUS = 0x002CC;
        private const int TABLET_DISABLE_PRESSANDHOLD = 0x00000001;

        private const int TABLET_DISABLE_PENTAPFEEDBACK = 0x00000008;
        private const int TABLET_DISABLE_PENBARRELFEEDBACK = 0x00000010;
        private const int TABLET_DISABLE_TOUCHUIFORCEON = 0x00000100;
        private const int TABLET_DISABLE_TOUCHUIFORCEOFF = 0x00000200;
        private const int TABLET_DISABLE_TOUCHSWITCH = 0x00008000;
        private const int TABLET_DISABLE_FLICKS = 0x00010000;
        private const int TABLET_ENABLE_FLICKSONCONTEXT = 0x00020000;
        private const int TABLET_ENABLE_FLICKLEARNINGMODE = 0x00040000;

        private const int TABLET_DISABLE_SMOOTHSCROLLING = 0x00080000;
        private const int TABLET_DISABLE_FLICKFALLBACKKEYS = 0x00100000;

        private const int TABLET_ENABLE_MULTITOUCHDATA = 0x01000000;

        #endregion

        #region Dll imports

        [DllImport("user32.dll")]
        private static extern bool SetProp(IntPtr hwnd, string lpString, IntPtr hData);

        [DllImport("user32.dll")]
        private static extern int RemoveProp(IntPtr hwnd, string lpString);

        #endregion

        /// <summary>
        /// Returns true only when tablets were listed, the StylusLogic object was found and the
        /// removal loop finished.
        /// </summary>
        public static bool DisableStylusSupport()
        {
            bool bResult = false;
            
            TabletDeviceCollection refTabletDevices = Tablet.TabletDevices;

            // With no tablets listed, this returns false, so the provider's per-frame retry keeps
            // calling until the limit.
            if (refTabletDevices.Count > 0)
            {
                // get the StylusLogic property of the input manager
                Type inputManagerType = typeof(InputManager);
                // StylusLogic is a non-public instance property, so it is read through reflection
                // on InputManager.Current rather than through the public API.
                object objStylusLogic = inputManagerType.InvokeMember("StylusLogic",
                    BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic,
                    null, InputManager.Current, null);

                if (objStylusLogic != null)
                {
                    Type stylusLogicType = objStylusLogic.GetType();

                    // Index 0 is passed on every pass, so each call removes the first remaining
                    // tablet until the collection is empty.
                    while (refTabletDevices.Count > 0)
                    {
                        // call the OnTabletRemoved method so that the StylusLogic object get notified that a tablet
                        // device has been removed which will fire a  MsgTabletRemoved message when no stylus 
                        // device is present
                        stylusLogicType.InvokeMember("OnTabletRemoved",
                                BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic,
                                null, objStylusLogic, new object[] { (uint)0 }
                                );
                    }

                    Console.WriteLine("Win32API: stylus support has been disabled");

                    bResult = true;
                }
                else
                {
                    Console.WriteLine("Win32API: stylus support can not be disabled");
                }
            }
            else
            {
                Console.WriteLine("Win32API: no stylus detected, stylus support does not need to be disabled");
            }

            return bResult;
        }
    }
}
