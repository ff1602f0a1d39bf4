namespace Zalbevan
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// The user32 and kernel32 calls that the Windows native layer shares. It sits in namespace
    /// Zalbevan on purpose: without it the name binds to an internal class of System.Data.
    /// </summary>
    internal static class Win32NativeMethods
    {
        public const Int32 GWL_EXSTYLE = -20;
        public const Int32 WS_EX_TOPMOST = 0x00000008;
        public const Int32 WS_EX_TRANSPARENT = 0x00000020;
        public const Int32 WS_EX_TOOLWINDOW = 0x00000080;
        public const Int32 WS_EX_LAYERED = 0x00080000;
        public const Int32 WS_EX_NOACTIVATE = 0x08000000;

        public const Int32 VK_LBUTTON = 0x01;
        public const Int32 VK_SHIFT = 0x10;
        public const Int32 VK_CONTROL = 0x11;
        public const Int32 VK_MENU = 0x12;
        public const Int32 VK_CAPITAL = 0x14;
        public const Int32 VK_LWIN = 0x5B;
        public const Int32 VK_RWIN = 0x5C;

        public const Int32 WM_QUIT = 0x0012;
        public const Int32 WM_INPUTLANGCHANGEREQUEST = 0x0050;
        public const Int32 WM_KEYDOWN = 0x0100;
        public const Int32 WM_SYSKEYDOWN = 0x0104;
        public const Int32 WM_MOUSEMOVE = 0x0200;
        public const Int32 WM_LBUTTONUP = 0x0202;

        public const Int32 SW_HIDE = 0;
        public const Int32 SW_SHOWNOACTIVATE = 4;
        public const Int32 SW_RESTORE = 9;

        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        public const UInt32 SWP_NOSIZE = 0x0001;
        public const UInt32 SWP_NOMOVE = 0x0002;
        public const UInt32 SWP_NOACTIVATE = 0x0010;

        /// <summary>
        /// The metrics NativeApi writes to the trace at start.
        /// </summary>
        public enum SystemMetrics
        {
            CxScreen = 0,
            CyScreen = 1,
            CMouseButtons = 43,
            XVirtualScreen = 76,
            YVirtualScreen = 77,
            CxVirtualScreen = 78,
            CyVirtualScreen = 79,
            CMonitors = 80,
            RemoteSession = 0x1000,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public Int32 X;
            public Int32 Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public Int32 Left;
            public Int32 Top;
            public Int32 Right;
            public Int32 Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MSG
        {
            public IntPtr hwnd;
            public UInt32 message;
            public IntPtr wParam;
            public IntPtr lParam;
            public UInt32 time;
            public POINT pt;
        }

        public delegate IntPtr HookProc(Int32 code, IntPtr wParam, IntPtr lParam);

        public delegate void WinEventProc(IntPtr hWinEventHook, UInt32 eventType, IntPtr hwnd, Int32 idObject, Int32 idChild, UInt32 eventThread, UInt32 eventTime);

        [DllImport("user32.dll")]
        public static extern Int32 GetSystemMetrics(Int32 index);

        [DllImport("user32.dll")]
        public static extern Int16 GetAsyncKeyState(Int32 virtualKey);

        [DllImport("user32.dll")]
        public static extern Int16 GetKeyState(Int32 virtualKey);

        [DllImport("user32.dll")]
        public static extern Boolean GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        public static extern Boolean SetCursorPos(Int32 x, Int32 y);

        [DllImport("user32.dll")]
        public static extern IntPtr GetFocus();

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern Boolean SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern UInt32 GetWindowThreadProcessId(IntPtr hWnd, out UInt32 processId);

        [DllImport("kernel32.dll")]
        public static extern UInt32 GetCurrentThreadId();

        [DllImport("user32.dll")]
        public static extern Boolean AttachThreadInput(UInt32 idAttach, UInt32 idAttachTo, Boolean attach);

        [DllImport("user32.dll")]
        public static extern Boolean IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern Boolean IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern Boolean ShowWindow(IntPtr hWnd, Int32 command);

        [DllImport("user32.dll")]
        public static extern Boolean SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, Int32 x, Int32 y, Int32 cx, Int32 cy, UInt32 flags);

        [DllImport("user32.dll")]
        public static extern Boolean GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        public static extern Boolean MoveWindow(IntPtr hWnd, Int32 x, Int32 y, Int32 width, Int32 height, Boolean repaint);

        [DllImport("user32.dll")]
        public static extern Boolean PostMessage(IntPtr hWnd, Int32 message, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern Boolean PostThreadMessage(UInt32 threadId, Int32 message, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern Int32 GetMessage(out MSG msg, IntPtr hWnd, UInt32 filterMin, UInt32 filterMax);

        [DllImport("user32.dll")]
        public static extern Boolean PeekMessage(out MSG msg, IntPtr hWnd, UInt32 filterMin, UInt32 filterMax, UInt32 remove);

        [DllImport("user32.dll")]
        public static extern Boolean TranslateMessage(ref MSG msg);

        [DllImport("user32.dll")]
        public static extern IntPtr DispatchMessage(ref MSG msg);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(Int32 hookId, HookProc hookProc, IntPtr module, UInt32 threadId);

        [DllImport("user32.dll")]
        public static extern Boolean UnhookWindowsHookEx(IntPtr hook);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hook, Int32 code, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr SetWinEventHook(UInt32 eventMin, UInt32 eventMax, IntPtr module, WinEventProc winEventProc, UInt32 processId, UInt32 threadId, UInt32 flags);

        [DllImport("user32.dll")]
        public static extern Boolean UnhookWinEvent(IntPtr hook);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle(String moduleName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern Int16 VkKeyScanEx(Char c, IntPtr keyboardLayout);

        [DllImport("user32.dll")]
        public static extern UInt32 MapVirtualKeyEx(UInt32 code, UInt32 mapType, IntPtr keyboardLayout);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 ToUnicodeEx(UInt32 virtualKey, UInt32 scanCode, Byte[] keyState, StringBuilder buffer, Int32 bufferSize, UInt32 flags, IntPtr keyboardLayout);
    }
}
