/*
 * Helpers for input: telling mouse or stylus events that come from touch apart from other events,
 * and forwarding RFID tag and custom event reports to their managers.
 */
using System.Windows.Input;
using SellaNex.Input.CustomEvent;
using SellaNex.RFID;
using System;

namespace SellaNex.Input
{
    public static class IFWInputHelpers
    {
        public static bool MouseEventIsNotATouch(this MouseEventArgs e)
        {
            bool bResult = true;

            // With no stylus device this is a plain mouse event and the result stays true; a
            // stylus device without a tablet device is treated as touch.
            if (e.StylusDevice != null)
            {
                if (e.StylusDevice.TabletDevice != null)
                {
                    bResult = e.StylusDevice.TabletDevice.Type != TabletDeviceType.Touch;
                }
                else
                {
                    bResult = false;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Same test as MouseEventIsNotATouch, applied to stylus events, but called as a plain
        /// static method.
        /// </summary>
        public static bool StylusEventIsNotATouch(StylusEventArgs e)
        {
            Boolean bResult = true;

            if (e.StylusDevice != null)
            {
                if (e.StylusDevice.TabletDevice != null)
                {
                    bResult = e.StylusDevice.TabletDevice.Type != TabletDeviceType.Touch;
                }
                else
                {
                    bResult = false;
                }
            }

            return bResult;
        }

        //RFID
        public static bool RaiseRFIDTagDown(string strTagID)
        {
            return IFWRFIDManager.ReportDown(strTagID);
        }

        public static bool RaiseRFIDTagUp(string strTagID)
        {
            return IFWRFIDManager.ReportUp(strTagID);
        }

        //Custom Events
        public static bool RaiseCustomEvent(string strEventName)
        {
            // Returns false for a null or empty name or when raising the event for any listener
            // fails.
            return IFWCustomEventManager.RaiseCustomEvent(strEventName);
        }
    }
}
