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
        TouchUp,

        // The names that the plug-ins give the contact events of the touch engines: a contact
        // appears (down), moves, disappears (up) and is deleted (up, if it was still down).
        Unknown = None,
        Appear = TouchDown,
        Move = TouchMove,
        Disappear = TouchUp,
        Deleted = TouchUp
    }
}
