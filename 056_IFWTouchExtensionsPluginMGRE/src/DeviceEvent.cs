/*
 * Native touch-event layout: the provider steps through the callback array by Marshal.SizeOf of
 * this struct, so field order and types must stay matched.
 */
namespace IFWTouchExtensions.PluginMGRE
{
    public struct DeviceEvent
    {
        public int nSourceID;
        public int nID; //contact id
        public int eEventType;
        public int nTimeStamp;
        public float fX;
        public float fY;
        public int nAbsolute;
        public float fWidth;
        public float fHeight;
        public int nIsTag;
        public int nMarkerID;
        public float fAngle;
    }
}
