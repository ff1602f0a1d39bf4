namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Records the keyboard and mouse calls that the library makes on the native layer.
    /// </summary>
    internal class RecordingNativeMethods : INativeMethods
    {
        /// <summary>
        /// Calls are kept in the order made, and every add goes through the lock in Record.
        /// </summary>
        public List<String> Calls { get; } = new List<String>();

        /// <summary>
        /// Modifiers are recorded as their integer flags.
        /// </summary>
        public Boolean SendKeyboardShortcut(Char c, ModifierKey modifierKeys, Int32 keyboardLayoutId = -1) => this.Record($"{c} {(Int32)modifierKeys}");
        public Boolean SendKeyboardShortcut(VirtualKeyCode virtualKeyCode, ModifierKey modifierKeys, Int32 keyboardLayoutId = -1) => this.Record($"{virtualKeyCode} {(Int32)modifierKeys}");
        public Boolean TryChangeKeyboardLayout(Int32 keyboardLayoutId, out Int32 previousKeyboardLayoutId)
        {
            // A fixed previous layout gives callers something to restore.
            previousKeyboardLayoutId = 1033;
            return this.Record($"layout {keyboardLayoutId}");
        }
        public void ChangeNativeKeyboardLayout(Int32 keyboardLayoutId) => this.Record($"restore {keyboardLayoutId}");
        public void MouseClick(MouseButton button) => this.Record("Click " + button);
        public void MouseDoubleClick(MouseButton button) => this.Record("DoubleClick " + button);
        public void MouseMove(Int32 deltaX, Int32 deltaY) => this.Record($"Move {deltaX} {deltaY}");
        public void MouseWheelMove(Int32 clicks) => this.Record("Wheel " + clicks);
        /// <summary>
        /// The process queries report nothing: no id, no active name, empty lists.
        /// </summary>
        public Int32 GetProcessId(String processName) => -1;
        public String GetActiveProcessName() => null;
        public String[] GetRunningProcessNames() => Array.Empty<String>();
        public void ActivateProcess(Int32 processId) { }
        /// <summary>
        /// ExitProcess always reports success.
        /// </summary>
        public Boolean ExitProcess(Int32 processId, Int32 timeoutInMilliseconds) => true;
        public Int32[] GetProcessPorts(Int32 processId) => Array.Empty<Int32>();

        private Boolean Record(String call)
        {
            lock (this.Calls)
            {
                this.Calls.Add(call);
            }
            // Every recorded input call reports success.
            return true;
        }
    }
}
