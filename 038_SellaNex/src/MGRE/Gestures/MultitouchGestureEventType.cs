namespace SellaNex.MGRE.Gestures
{
    /// <summary>
    /// Names of the gesture event types found in MultitouchGestureEventArgs.EventType, the codes the
    /// recognition engine gives (see MultitouchGestureDevice.EVENTTYPE_*): a gesture is detected and
    /// begins when it appears, goes on with updates, and ends (fingers lifted, inertia taking over)
    /// when it disappears.
    /// </summary>
    public static class MultitouchGestureEventType
    {
        public const int MT_Detect = MultitouchGestureDevice.EVENTTYPE_APPEAR;
        public const int Begin = MultitouchGestureDevice.EVENTTYPE_APPEAR;
        public const int Start = MultitouchGestureDevice.EVENTTYPE_APPEAR;
        public const int Move = MultitouchGestureDevice.EVENTTYPE_UPDATE;
        public const int Update = MultitouchGestureDevice.EVENTTYPE_UPDATE;
        public const int Delta = MultitouchGestureDevice.EVENTTYPE_UPDATE;
        public const int Complete = MultitouchGestureDevice.EVENTTYPE_DISAPPEAR;
        public const int Inertia = MultitouchGestureDevice.EVENTTYPE_DISAPPEAR;
    }
}
