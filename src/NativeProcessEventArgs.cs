/*
 * Immutable event arguments for a process: its id, its parent's id, its file path and its name,
 * each set once by the constructor and exposed through a getter-only property.
 */
namespace Zalbevan
{
    using System;

    public class NativeProcessEventArgs
        : EventArgs
    {
        public Int32 ProcessId { get; }

        public Int32 ParentProcessId { get; }

        public String ProcessFilePath { get; }

        public String ProcessName { get; }

        public NativeProcessEventArgs(Int32 processId, Int32 parentProcessId, String processFilePath, String processName)
        {
            this.ProcessId = processId;
            this.ParentProcessId = parentProcessId;
            this.ProcessFilePath = processFilePath;
            this.ProcessName = processName;
        }
    }
}
