namespace Zalbevan
{
    public enum PluginStatus
    {
        /// <summary>
        /// Normal is zero, so a default status means no error.
        /// </summary>
        Normal = 0,
        Error,
    }
}
