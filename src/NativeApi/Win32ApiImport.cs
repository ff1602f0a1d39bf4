/*
 * Declares user32 imports and builds two helpers on them: finding the window with keyboard focus
 * even when it belongs to another thread, and reading the keyboard layout of that window's thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Zalbevan
{
    internal static class Win32ApiImport
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr GetAncestor(IntPtr hWnd, UInt32 gaFlags);

        [DllImport("user32.dll")]
        public static extern UInt32 GetWindowThreadProcessId(IntPtr hWnd, out UInt32 lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern bool EnumChildWindows(IntPtr hwndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// GetFocus sees focus only in the calling thread's input queue. When it finds nothing,
        /// this thread's input is briefly attached to the foreground window's thread, GetFocus is
        /// asked again, and the two are detached. Returns IntPtr.Zero when there is no foreground
        /// window or when either step fails.
        /// </summary>
        public static IntPtr GetFocusedWindow()
        {
            var focusedWindow = Win32NativeMethods.GetFocus();
            if (focusedWindow != IntPtr.Zero)
            {
                return focusedWindow;
            }

            var foregroundWindow = Win32NativeMethods.GetForegroundWindow();
            if (IntPtr.Zero == foregroundWindow)
            {
                Tracer.Warning("GetForegroundWindow failed");
                return IntPtr.Zero;
            }

            var foregroundThreadId = Win32NativeMethods.GetWindowThreadProcessId(foregroundWindow, out _);
            if (foregroundThreadId == 0)
            {
                Tracer.Warning(String.Format("GetWindowThreadProcessId failed with error {0}", Marshal.GetLastWin32Error()));
                return IntPtr.Zero;
            }

            var currentThreadId = Win32NativeMethods.GetCurrentThreadId();
            if (!Win32NativeMethods.AttachThreadInput(currentThreadId, foregroundThreadId, true))
            {
                Tracer.Warning("AttachThreadInput failed");
                return IntPtr.Zero;
            }

            focusedWindow = Win32NativeMethods.GetFocus();
            // Detaching right after the query means the two threads share input state only for
            // that one call.
            Win32NativeMethods.AttachThreadInput(currentThreadId, foregroundThreadId, false);
            return focusedWindow;
        }

        /// <summary>
        /// GetWindowThreadProcessId gives the window's thread id, which selects the layout. A zero
        /// handle gives thread id 0, for which GetKeyboardLayout returns the calling thread's
        /// layout.
        /// </summary>
        public static IntPtr GetCurrentKeyboardLayout(IntPtr focusedWindow)
        {
            return Win32ApiImport.GetKeyboardLayout(Win32ApiImport.GetWindowThreadProcessId(focusedWindow, out _));
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetKeyboardLayout(UInt32 idThread);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr LoadKeyboardLayout(String pwszKLID, UInt32 flags);

        /// <summary>
        /// Callback for EnumChildWindows; returning true continues the enumeration and false stops
        /// it.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);
    }
}
