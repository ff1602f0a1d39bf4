/*
 * Carries the Win32Process that a process-watcher event reports to its handlers.
 */
using System;

namespace Zalbevan
{
    public class Win32ProcessWatcherEventArgs : EventArgs
    {
        public Win32Process Process { get; }

        public Win32ProcessWatcherEventArgs(Win32Process process)
        {
            this.Process = process;
        }
    }
}
