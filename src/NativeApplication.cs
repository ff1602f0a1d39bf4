/*
 * Describes an application by display name, process and bundle names, executable path, icon and
 * related fields. The helpers pick the Windows or other-platform identifier.
 */
namespace Zalbevan
{
    using System;

    public class NativeApplication
    {
        public String DisplayName { get; set; }
        public String Description { get; set; }
        public String ProcessName { get; set; }
        public String BundleName { get; set; }
        public String ExecutablePath { get; set; }
        public Byte[] Icon { get; set; }
        /// <summary>
        /// The constructor does not set these, so they stay -1 and IntPtr.Zero until assigned.
        /// </summary>
        public Int32 ProcessId { get; set; } = -1;
        public IntPtr MainWindowHandle { get; set; } = IntPtr.Zero;
        public String ExecuteApplicationActionParameter { get; set; }

        public NativeApplication(String displayName, String processName, String bundleName, Byte[] icon, String executablePath = null, String description = null, String executeApplicationActionParameter = null)
        {
            DisplayName = displayName;
            Description = description;
            ProcessName = processName;
            BundleName = bundleName;
            Icon = icon;
            ExecutablePath = executablePath;
            ExecuteApplicationActionParameter = executeApplicationActionParameter;
        }

        /// <summary>
        /// Returns ProcessName on Windows and BundleName elsewhere; either can be null if it was
        /// not given.
        /// </summary>
        public String GetProcessOrBundleName() =>
            Helpers.IsWindows()
                ? ProcessName
                : BundleName;

        /// <summary>
        /// ExecutablePath is null in the constructor by default, so on Windows this returns null
        /// unless a path was passed.
        /// </summary>
        public String GetExecutablePathOrBundleName() =>
            Helpers.IsWindows()
                ? ExecutablePath
                : BundleName;
    }
}
