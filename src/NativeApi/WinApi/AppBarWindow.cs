namespace Zalbevan.WinApi
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// A window registered with the shell as an application bar, so docking it to a screen edge
    /// makes maximized windows leave room for it.
    /// </summary>
    public class AppBarWindow
    {
        private const UInt32 ABM_NEW = 0;
        private const UInt32 ABM_QUERYPOS = 2;
        private const UInt32 ABM_SETPOS = 3;

        [StructLayout(LayoutKind.Sequential)]
        private struct APPBARDATA
        {
            public UInt32 cbSize;
            public IntPtr hWnd;
            public UInt32 uCallbackMessage;
            public UInt32 uEdge;
            public Win32NativeMethods.RECT rc;
            public IntPtr lParam;
        }

        [DllImport("shell32.dll")]
        private static extern UIntPtr SHAppBarMessage(UInt32 message, ref APPBARDATA data);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 RegisterWindowMessage(String name);

        private static readonly Dictionary<IntPtr, AppBarWindow> _appBarWindows = new Dictionary<IntPtr, AppBarWindow>();

        private readonly IntPtr _windowHandle;

        private AppBarWindow(IntPtr windowHandle)
        {
            this._windowHandle = windowHandle;
            var data = this.CreateData();
            data.uCallbackMessage = RegisterWindowMessage("ZalbevanAppBarMessage");
            SHAppBarMessage(ABM_NEW, ref data);
        }

        /// <summary>
        /// The shell allows one registration a window, so each handle keeps its instance.
        /// </summary>
        public static AppBarWindow GetOrCreate(IntPtr windowHandle)
        {
            lock (_appBarWindows)
            {
                if (!_appBarWindows.TryGetValue(windowHandle, out var appBarWindow))
                {
                    appBarWindow = new AppBarWindow(windowHandle);
                    _appBarWindows[windowHandle] = appBarWindow;
                }
                return appBarWindow;
            }
        }

        /// <summary>
        /// Keeps the window's width (left, right) or height (top, bottom) and stretches it along
        /// the edge of its screen, where the shell allows.
        /// </summary>
        public Boolean Dock(AppBarEdge edge)
        {
            if (!Win32NativeMethods.GetWindowRect(this._windowHandle, out var window))
            {
                return false;
            }

            var width = window.Right - window.Left;
            var height = window.Bottom - window.Top;
            var screen = Screen.FromHandle(this._windowHandle).Bounds;

            var data = this.CreateData();
            data.uEdge = (UInt32)edge;
            data.rc = new Win32NativeMethods.RECT { Left = screen.Left, Top = screen.Top, Right = screen.Right, Bottom = screen.Bottom };
            SetThickness(ref data.rc, edge, width, height);
            // The shell may move the proposed edge away from other app bars; the thickness is set
            // again on the edge it returns.
            SHAppBarMessage(ABM_QUERYPOS, ref data);
            SetThickness(ref data.rc, edge, width, height);
            SHAppBarMessage(ABM_SETPOS, ref data);

            return Win32NativeMethods.MoveWindow(this._windowHandle, data.rc.Left, data.rc.Top, data.rc.Right - data.rc.Left, data.rc.Bottom - data.rc.Top, true);
        }

        private APPBARDATA CreateData() => new APPBARDATA { cbSize = (UInt32)Marshal.SizeOf(typeof(APPBARDATA)), hWnd = this._windowHandle };

        private static void SetThickness(ref Win32NativeMethods.RECT rc, AppBarEdge edge, Int32 width, Int32 height)
        {
            switch (edge)
            {
                case AppBarEdge.Left:
                    rc.Right = rc.Left + width;
                    break;
                case AppBarEdge.Right:
                    rc.Left = rc.Right - width;
                    break;
                case AppBarEdge.Top:
                    rc.Bottom = rc.Top + height;
                    break;
                case AppBarEdge.Bottom:
                    rc.Top = rc.Bottom - height;
                    break;
            }
        }
    }
}
