namespace Zalbevan.WinApi
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A low-level keyboard hook: reports every key press and release in the session. Keys are
    /// passed on to the other hooks and the applications.
    /// </summary>
    public class KeyboardHook
    {
        private const Int32 WH_KEYBOARD_LL = 13;

        private readonly Win32MessageLoop _messageLoop = new Win32MessageLoop("KeyboardHook");
        // Held in a field so the delegate the system calls is not collected while hooked.
        private readonly Win32NativeMethods.HookProc _hookProc;
        private IntPtr _hook;

        public event EventHandler<KeyboardHookKeyboardEventArgs> KeyboardEvent;

        public KeyboardHook() => this._hookProc = this.OnHook;

        public void Start() => this._messageLoop.Start(
            () => this._hook = Win32NativeMethods.SetWindowsHookEx(WH_KEYBOARD_LL, this._hookProc, Win32NativeMethods.GetModuleHandle(null), 0),
            () => Win32NativeMethods.UnhookWindowsHookEx(this._hook));

        public void Stop() => this._messageLoop.Stop();

        private IntPtr OnHook(Int32 code, IntPtr wParam, IntPtr lParam)
        {
            if (code >= 0)
            {
                try
                {
                    // KBDLLHOOKSTRUCT starts with the virtual-key code.
                    var message = wParam.ToInt32();
                    var virtualKeyCode = (VirtualKeyCode)(UInt16)Marshal.ReadInt32(lParam);
                    var isPressed = (message == Win32NativeMethods.WM_KEYDOWN) || (message == Win32NativeMethods.WM_SYSKEYDOWN);
                    this.KeyboardEvent?.Invoke(this, new KeyboardHookKeyboardEventArgs(isPressed, virtualKeyCode));
                }
                catch (Exception ex)
                {
                    Tracer.Error(ex, "Cannot handle keyboard hook event");
                }
            }

            return Win32NativeMethods.CallNextHookEx(this._hook, code, wParam, lParam);
        }
    }
}
