namespace Zalbevan
{
    using System;

    public interface INativeMethods
    {
        Int32 GetProcessId(String processName);
        String GetActiveProcessName();
        String[] GetRunningProcessNames();
        void ActivateProcess(Int32 processId);
        /// <summary>
        /// The timeout bounds the wait for the process to end.
        /// </summary>
        Boolean ExitProcess(Int32 processId, Int32 timeoutInMilliseconds);
        Int32[] GetProcessPorts(Int32 processId);
        Boolean SendKeyboardShortcut(Char c, ModifierKey modifierKeys, Int32 keyboardLayoutId = -1);
        Boolean SendKeyboardShortcut(VirtualKeyCode virtualKeyCode, ModifierKey modifierKeys, Int32 keyboardLayoutId = -1);
        /// <summary>
        /// Gives back the previous layout id, so the caller can switch back afterwards.
        /// </summary>
        Boolean TryChangeKeyboardLayout(Int32 keyboardLayoutId, out Int32 previousKeyboardLayoutId);
        void ChangeNativeKeyboardLayout(Int32 keyboardLayoutId);
        void MouseClick(MouseButton button);
        void MouseDoubleClick(MouseButton button);
        void MouseMove(Int32 deltaX, Int32 deltaY);
        void MouseWheelMove(Int32 clicks);
    }
}
