namespace Zalbevan
{
    public enum DeviceTouchEventType
    {
        /// <summary>
        /// Unknown is 0, the value of an event type never set.
        /// </summary>
        Unknown = 0,
        Tap,
        DoubleTap,
        Move,
        VerticalSwipe,
        TwoFingerTap,
        TouchDown,
        TouchUp,
        Press,
        LongPress,
    }
}
