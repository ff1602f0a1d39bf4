namespace Zalbevan
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;

    public static class ServiceControllerExtensions
    {
        public static ServiceStartMode GetStartMode(this ServiceController serviceController) => serviceController.StartType;

        /// <summary>
        /// ServiceController cannot change the start type itself; the service manager can.
        /// </summary>
        public static void SetStartMode(this ServiceController serviceController, ServiceStartMode startMode)
        {
            // ServiceNoChange keeps the service type and error control, and null strings and a
            // zero tag pointer leave the other settings unchanged. The cast needs ServiceStartMode
            // to match the Win32 start types, for example Automatic is 2.
            if (!ChangeServiceConfig(serviceController.ServiceHandle, ServiceNoChange, (UInt32)startMode, ServiceNoChange, null, null, IntPtr.Zero, null, null, null, null))
            {
                // SetLastError keeps the call's error code, so GetLastWin32Error reads it here.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        private const UInt32 ServiceNoChange = 0xFFFFFFFF;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Boolean ChangeServiceConfig(SafeHandle service, UInt32 serviceType, UInt32 startType, UInt32 errorControl, String binaryPathName,
            String loadOrderGroup, IntPtr tagId, String dependencies, String serviceStartName, String password, String displayName);
    }
}
