namespace Zalbevan
{
    public enum DeviceButtonEventType
    {
        /// <summary>
        /// Unknown is 0, the value of an event type never set.
        /// </summary>
        Unknown = 0,
        Press,
        Release,
        LongPress,
        RepeatPress,
        DownPress1,
        DownPress2,
    }
}
