namespace Zalbevan.WinApi
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A low-level mouse hook: reports every mouse message in the session, which is passed on.
    /// </summary>
    public class MessageHookMouseLowLevel
    {
        private const Int32 WH_MOUSE_LL = 14;

        private readonly Win32MessageLoop _messageLoop = new Win32MessageLoop("MouseHook");
        // Held in a field so the delegate the system calls is not collected while hooked.
        private readonly Win32NativeMethods.HookProc _hookProc;
        private IntPtr _hook;

        public event EventHandler<MessageHookMouseLowLevelEventArgs> MouseEvent;

        public MessageHookMouseLowLevel() => this._hookProc = this.OnHook;

        public void Start() => this._messageLoop.Start(
            () => this._hook = Win32NativeMethods.SetWindowsHookEx(WH_MOUSE_LL, this._hookProc, Win32NativeMethods.GetModuleHandle(null), 0),
            () => Win32NativeMethods.UnhookWindowsHookEx(this._hook));

        public void Stop() => this._messageLoop.Stop();

        private IntPtr OnHook(Int32 code, IntPtr wParam, IntPtr lParam)
        {
            if (code >= 0)
            {
                try
                {
                    // MSLLHOOKSTRUCT starts with the cursor position.
                    var point = Marshal.PtrToStructure<Win32NativeMethods.POINT>(lParam);
                    this.MouseEvent?.Invoke(this, new MessageHookMouseLowLevelEventArgs(wParam.ToInt32(), point.X, point.Y));
                }
                catch (Exception ex)
                {
                    Tracer.Error(ex, "Cannot handle mouse hook event");
                }
            }

            return Win32NativeMethods.CallNextHookEx(this._hook, code, wParam, lParam);
        }
    }
}
