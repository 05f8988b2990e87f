namespace SellaNex.Input
{
    /// <summary>
    /// None is zero, so a default value means no event.
    /// </summary>
    public enum TouchDeviceEventType
    {
        None = 0,
        TouchDown,
        TouchMove,
        TouchUp
    }
}
