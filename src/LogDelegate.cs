namespace Zalbevan
{
    using System;

    /// <summary>
    /// The exception is null when nothing failed.
    /// </summary>
    public delegate void LogDelegate(String message, Exception exception);
}
