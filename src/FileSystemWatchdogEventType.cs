namespace Zalbevan
{
    public enum FileSystemWatchdogEventType
    {
        /// <summary>
        /// None is 0, the value of an event never set.
        /// </summary>
        None = 0,
        Created,
        Modified,
        Deleted,
    }
}
