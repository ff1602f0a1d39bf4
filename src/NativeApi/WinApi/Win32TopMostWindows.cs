namespace Zalbevan.WinApi
{
    using System;
    using System.Collections.Generic;
    using System.Timers;

    /// <summary>
    /// Keeps locked windows above other topmost windows: the topmost style alone lets a window
    /// that becomes topmost later cover them, so their z-order is set again twice a second.
    /// </summary>
    public class Win32TopMostWindows
    {
        private static readonly Lazy<Win32TopMostWindows> _lazy = new Lazy<Win32TopMostWindows>(() => new Win32TopMostWindows());

        public static Win32TopMostWindows Instance => _lazy.Value;

        private readonly HashSet<IntPtr> _windowHandles = new HashSet<IntPtr>();
        private readonly Timer _timer = new Timer(500);

        private Win32TopMostWindows() => this._timer.Elapsed += (s, e) => this.RaiseWindows();

        public void Lock(IntPtr windowHandle)
        {
            lock (this._windowHandles)
            {
                this._windowHandles.Add(windowHandle);
                this._timer.Start();
            }
            this.RaiseWindows();
        }

        private void RaiseWindows()
        {
            lock (this._windowHandles)
            {
                // Closed windows drop out; the timer stops with the last one.
                this._windowHandles.RemoveWhere(handle => !Win32NativeMethods.IsWindow(handle));
                foreach (var handle in this._windowHandles)
                {
                    Win32NativeMethods.SetWindowPos(handle, Win32NativeMethods.HWND_TOPMOST, 0, 0, 0, 0, Win32NativeMethods.SWP_NOMOVE | Win32NativeMethods.SWP_NOSIZE | Win32NativeMethods.SWP_NOACTIVATE);
                }
                if (this._windowHandles.Count == 0)
                {
                    this._timer.Stop();
                }
            }
        }
    }
}
