namespace Zalbevan
{
    public enum PluginImageSize
    {
        /// <summary>
        /// Zero is the default; XliffFileWriter then puts no size in file names.
        /// </summary>
        None = 0,
        Width60,
        Width90,
    }
}
