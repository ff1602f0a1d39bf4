/*
 * Immutable event data pairing a window handle with a process ID and thread ID, all set once by
 * the constructor.
 */
namespace Zalbevan
{
    using System;

    public class ForegroundWatcherEventArgs : EventArgs
    {
        public IntPtr WindowHandle { get; }

        public Int32 ProcessId { get; }

        public UInt32 ThreadId { get; }

        public ForegroundWatcherEventArgs(IntPtr windowHandle, Int32 processId, UInt32 threadId)
            => (this.WindowHandle, this.ProcessId, this.ThreadId) = (windowHandle, processId, threadId);
    }
}
