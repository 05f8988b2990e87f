/*
 * Native connection-event layout read from a callback pointer; eEventType 1 means connected, and
 * any other value means disconnected.
 */
using System.Runtime.InteropServices;

namespace IFWTouchExtensions.PluginMGRE
{
    public struct ConnectionEvent
    {
        public int eEventType;
        public int nTimeStamp;
        public int nID;
        public int eDeviceType;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string strName;
    }
}
