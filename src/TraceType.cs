namespace Zalbevan
{
    public enum TraceType
    {
        /// <summary>
        /// The values are ordered by severity, with Verbose lowest.
        /// </summary>
        Verbose,
        Trace,
        Warning,
        Error,
        Fatal,
    }
}
