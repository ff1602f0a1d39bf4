namespace Zalbevan
{
    using System;

    public interface INativeProcessEvents
    {
        /// <summary>
        /// Start, exit and activation of a process come as three separate events.
        /// </summary>
        event EventHandler<NativeProcessEventArgs> ProcessStarted;
        event EventHandler<NativeProcessEventArgs> ProcessExited;
        event EventHandler<NativeProcessEventArgs> ProcessActivated;
    }
}
