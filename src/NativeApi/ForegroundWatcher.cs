namespace Zalbevan
{
    using System;

    using Zalbevan.WinApi;

    /// <summary>
    /// Reports each change of the foreground window, through a WinEvent hook on its own message
    /// loop.
    /// </summary>
    public sealed class ForegroundWatcher
    {
        private const UInt32 EVENT_SYSTEM_FOREGROUND = 0x0003;
        private const UInt32 WINEVENT_OUTOFCONTEXT = 0x0000;

        private readonly Win32MessageLoop _messageLoop = new Win32MessageLoop("ForegroundWatcher");
        // Held in a field so the delegate the system calls is not collected while hooked.
        private readonly Win32NativeMethods.WinEventProc _winEventProc;
        private IntPtr _hook;

        public event EventHandler<ForegroundWatcherEventArgs> ForegroundChanged;

        public ForegroundWatcher() => this._winEventProc = this.OnWinEvent;

        public void Start() => this._messageLoop.Start(
            () => this._hook = Win32NativeMethods.SetWinEventHook(EVENT_SYSTEM_FOREGROUND, EVENT_SYSTEM_FOREGROUND, IntPtr.Zero, this._winEventProc, 0, 0, WINEVENT_OUTOFCONTEXT),
            () => Win32NativeMethods.UnhookWinEvent(this._hook));

        public void Stop() => this._messageLoop.Stop();

        private void OnWinEvent(IntPtr hWinEventHook, UInt32 eventType, IntPtr hwnd, Int32 idObject, Int32 idChild, UInt32 eventThread, UInt32 eventTime)
        {
            try
            {
                Win32NativeMethods.GetWindowThreadProcessId(hwnd, out var processId);
                this.ForegroundChanged?.Invoke(this, new ForegroundWatcherEventArgs(hwnd, (Int32)processId, eventThread));
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Cannot handle foreground change");
            }
        }
    }
}
