namespace Zalbevan
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Window and process enumeration over user32 and the kernel32 Tool Help snapshots.
    /// </summary>
    internal static class Win32ApiHelpers
    {
        private const UInt32 TH32CS_SNAPPROCESS = 0x00000002;
        private const UInt32 TH32CS_SNAPMODULE = 0x00000008;
        private const UInt32 TH32CS_SNAPMODULE32 = 0x00000010;
        private static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PROCESSENTRY32
        {
            public UInt32 dwSize;
            public UInt32 cntUsage;
            public UInt32 th32ProcessID;
            public IntPtr th32DefaultHeapID;
            public UInt32 th32ModuleID;
            public UInt32 cntThreads;
            public UInt32 th32ParentProcessID;
            public Int32 pcPriClassBase;
            public UInt32 dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public String szExeFile;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MODULEENTRY32
        {
            public UInt32 dwSize;
            public UInt32 th32ModuleID;
            public UInt32 th32ProcessID;
            public UInt32 GlblcntUsage;
            public UInt32 ProccntUsage;
            public IntPtr modBaseAddr;
            public UInt32 modBaseSize;
            public IntPtr hModule;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String szModule;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public String szExePath;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateToolhelp32Snapshot(UInt32 flags, UInt32 processId);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "Process32FirstW")]
        private static extern Boolean Process32First(IntPtr snapshot, ref PROCESSENTRY32 entry);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "Process32NextW")]
        private static extern Boolean Process32Next(IntPtr snapshot, ref PROCESSENTRY32 entry);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "Module32FirstW")]
        private static extern Boolean Module32First(IntPtr snapshot, ref MODULEENTRY32 entry);

        [DllImport("kernel32.dll")]
        private static extern Boolean CloseHandle(IntPtr handle);

        [DllImport("user32.dll")]
        private static extern Boolean EnumWindows(Win32ApiImport.EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
        public static extern Int32 GetWindowLong(IntPtr hWnd, Int32 index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
        public static extern Int32 SetWindowLong(IntPtr hWnd, Int32 index, Int32 value);

        [DllImport("user32.dll")]
        public static extern Boolean IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowTextW")]
        private static extern Int32 GetWindowText(IntPtr hWnd, StringBuilder text, Int32 maxCount);

        /// <summary>
        /// The callback returns false to stop.
        /// </summary>
        public static void EnumerateTopLevelWindows(Func<IntPtr, Boolean> callback) => EnumWindows((hWnd, _) => callback(hWnd), IntPtr.Zero);

        /// <summary>
        /// The callback returns false to stop. A snapshot that cannot be taken throws
        /// Win32Exception with the system error, which the process watcher tells apart.
        /// </summary>
        public static void EnumerateProcesses(Func<PROCESSENTRY32, Boolean> callback)
        {
            var snapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
            if (snapshot == InvalidHandleValue)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                var entry = new PROCESSENTRY32 { dwSize = (UInt32)Marshal.SizeOf(typeof(PROCESSENTRY32)) };
                for (var found = Process32First(snapshot, ref entry); found && callback(entry); found = Process32Next(snapshot, ref entry))
                {
                }
            }
            finally
            {
                CloseHandle(snapshot);
            }
        }

        /// <summary>
        /// The first module is the executable, so it carries the full path that PROCESSENTRY32
        /// lacks. Protected processes deny the snapshot and give false.
        /// </summary>
        public static Boolean TryGetFirstModule(Int32 processId, out MODULEENTRY32 moduleEntry)
        {
            moduleEntry = new MODULEENTRY32 { dwSize = (UInt32)Marshal.SizeOf(typeof(MODULEENTRY32)) };
            var snapshot = CreateToolhelp32Snapshot(TH32CS_SNAPMODULE | TH32CS_SNAPMODULE32, (UInt32)processId);
            if (snapshot == InvalidHandleValue)
            {
                return false;
            }

            try
            {
                return Module32First(snapshot, ref moduleEntry);
            }
            finally
            {
                CloseHandle(snapshot);
            }
        }

        public static Int32 GetWindowProcessId(IntPtr hWnd)
        {
            Win32NativeMethods.GetWindowThreadProcessId(hWnd, out var processId);
            return (Int32)processId;
        }

        public static String GetWindowText(IntPtr hWnd)
        {
            var text = new StringBuilder(GetWindowTextLength(hWnd) + 1);
            GetWindowText(hWnd, text, text.Capacity);
            return text.ToString();
        }
    }
}
