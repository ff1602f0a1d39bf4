namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// INativeMethods on Windows: processes, keyboard layouts and input.
    /// </summary>
    public class NativeMethods : INativeMethods
    {
        private const Int32 AF_INET = 2;
        private const Int32 TCP_TABLE_OWNER_PID_LISTENER = 3;

        [DllImport("iphlpapi.dll")]
        private static extern Int32 GetExtendedTcpTable(IntPtr tcpTable, ref Int32 size, Boolean order, Int32 addressFamily, Int32 tableClass, Int32 reserved);

        /// <summary>
        /// The first process with this executable name, or -1.
        /// </summary>
        public Int32 GetProcessId(String processName) => Win32Process.FromProcessName(processName)?.FirstOrDefault()?.ProcessId ?? -1;

        public String GetActiveProcessName()
        {
            var processId = Win32ApiHelpers.GetWindowProcessId(Win32NativeMethods.GetForegroundWindow());
            return Win32Process.FromProcessId(processId)?.GetProcessName() ?? String.Empty;
        }

        public String[] GetRunningProcessNames()
        {
            var processNames = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
            Win32ApiHelpers.EnumerateProcesses(processEntry =>
            {
                processNames.Add(Path.GetFileNameWithoutExtension(processEntry.szExeFile));
                return true;
            });
            return processNames.ToArray();
        }

        public void ActivateProcess(Int32 processId)
        {
            var handle = Win32Process.FromProcessId(processId)?.GetMainWindowHandle() ?? IntPtr.Zero;
            if (handle == IntPtr.Zero)
            {
                Tracer.Warning($"No main window to activate for process ID {processId}");
                return;
            }
            if (Win32NativeMethods.IsIconic(handle))
            {
                Win32NativeMethods.ShowWindow(handle, Win32NativeMethods.SW_RESTORE);
            }
            Win32NativeMethods.SetForegroundWindow(handle);
        }

        /// <summary>
        /// Asks the process to close its main window; one still running after the timeout is
        /// terminated.
        /// </summary>
        public Boolean ExitProcess(Int32 processId, Int32 timeoutInMilliseconds)
        {
            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    if (process.CloseMainWindow() && process.WaitForExit(timeoutInMilliseconds))
                    {
                        return true;
                    }
                    process.Kill();
                    return process.WaitForExit(timeoutInMilliseconds);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Cannot exit process ID {processId}");
                return false;
            }
        }

        /// <summary>
        /// The IPv4 TCP ports the process listens on.
        /// </summary>
        public Int32[] GetProcessPorts(Int32 processId)
        {
            var size = 0;
            GetExtendedTcpTable(IntPtr.Zero, ref size, false, AF_INET, TCP_TABLE_OWNER_PID_LISTENER, 0);
            var table = Marshal.AllocHGlobal(size);
            try
            {
                var result = GetExtendedTcpTable(table, ref size, false, AF_INET, TCP_TABLE_OWNER_PID_LISTENER, 0);
                if (result != 0)
                {
                    Tracer.Warning($"GetExtendedTcpTable failed with error {result}");
                    return Array.Empty<Int32>();
                }

                // MIB_TCPTABLE_OWNER_PID: the row count, then rows of six DWORDs: state, local
                // address, local port, remote address, remote port, owning process.
                var ports = new List<Int32>();
                var count = Marshal.ReadInt32(table);
                for (var i = 0; i < count; i++)
                {
                    var row = table + 4 + (i * 24);
                    if (Marshal.ReadInt32(row, 20) == processId)
                    {
                        // The port is in network byte order in the low word.
                        var port = Marshal.ReadInt32(row, 8);
                        ports.Add(((port & 0xFF) << 8) | ((port >> 8) & 0xFF));
                    }
                }
                return ports.Distinct().ToArray();
            }
            finally
            {
                Marshal.FreeHGlobal(table);
            }
        }

        /// <summary>
        /// Sends the key that gives the character in the layout (-1: the foreground window's),
        /// with the shift state it needs; a character no key gives is typed as Unicode.
        /// </summary>
        public Boolean SendKeyboardShortcut(Char c, ModifierKey modifierKeys, Int32 keyboardLayoutId = -1)
        {
            var keyboardLayout = keyboardLayoutId == -1
                ? Win32ApiImport.GetCurrentKeyboardLayout(Win32ApiImport.GetFocusedWindow())
                : Win32ApiImport.LoadKeyboardLayout(keyboardLayoutId.ToString("X8"), 0);
            var keyScan = Win32NativeMethods.VkKeyScanEx(c, keyboardLayout);
            if (keyScan == -1)
            {
                return (modifierKeys == ModifierKey.None) && NewInputSender.SendUnicodeCharacter(c);
            }

            // The high byte holds the shift state: 1 Shift, 2 Control, 4 Alt.
            var shiftState = keyScan >> 8;
            if ((shiftState & 1) != 0)
            {
                modifierKeys |= ModifierKey.Shift;
            }
            if ((shiftState & 2) != 0)
            {
                modifierKeys |= ModifierKey.Control;
            }
            if ((shiftState & 4) != 0)
            {
                modifierKeys |= ModifierKey.Alt;
            }
            return NewInputSender.SendKeyboardShortcut((VirtualKeyCode)(keyScan & 0xFF), modifierKeys);
        }

        /// <summary>
        /// A virtual key is the same in every layout; KeyboardApi switches the layout around the
        /// call.
        /// </summary>
        public Boolean SendKeyboardShortcut(VirtualKeyCode virtualKeyCode, ModifierKey modifierKeys, Int32 keyboardLayoutId = -1)
            => NewInputSender.SendKeyboardShortcut(virtualKeyCode, modifierKeys);

        /// <summary>
        /// Layout ids are keyboard layout ids (0x0409 US, 0x0407 German...); the previous one is
        /// the language id of the focused window's layout. False when nothing had to change.
        /// </summary>
        public Boolean TryChangeKeyboardLayout(Int32 keyboardLayoutId, out Int32 previousKeyboardLayoutId)
        {
            var focusedWindow = Win32ApiImport.GetFocusedWindow();
            previousKeyboardLayoutId = (Int32)(Win32ApiImport.GetCurrentKeyboardLayout(focusedWindow).ToInt64() & 0xFFFF);
            if (previousKeyboardLayoutId == keyboardLayoutId)
            {
                return false;
            }
            return ChangeKeyboardLayout(focusedWindow, keyboardLayoutId);
        }

        public void ChangeNativeKeyboardLayout(Int32 keyboardLayoutId) => ChangeKeyboardLayout(Win32ApiImport.GetFocusedWindow(), keyboardLayoutId);

        public void MouseClick(MouseButton button) => NewInputSender.SendMouseClicks(button, 1);

        public void MouseDoubleClick(MouseButton button) => NewInputSender.SendMouseClicks(button, 2);

        public void MouseMove(Int32 deltaX, Int32 deltaY) => NewInputSender.SendMouseMove(deltaX, deltaY);

        public void MouseWheelMove(Int32 clicks) => NewInputSender.SendMouseWheel(clicks);

        private static Boolean ChangeKeyboardLayout(IntPtr window, Int32 keyboardLayoutId)
        {
            var keyboardLayout = Win32ApiImport.LoadKeyboardLayout(keyboardLayoutId.ToString("X8"), 0);
            if (keyboardLayout == IntPtr.Zero)
            {
                Tracer.Warning($"Cannot load keyboard layout {keyboardLayoutId:X8}");
                return false;
            }
            // The request goes to the window whose thread owns the layout; without a focused
            // window the foreground window takes it.
            var target = window != IntPtr.Zero ? window : Win32NativeMethods.GetForegroundWindow();
            return Win32NativeMethods.PostMessage(target, Win32NativeMethods.WM_INPUTLANGCHANGEREQUEST, IntPtr.Zero, keyboardLayout);
        }
    }
}
