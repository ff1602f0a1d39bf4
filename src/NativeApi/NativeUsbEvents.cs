namespace Zalbevan
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    using Zalbevan.WinApi;

    /// <summary>
    /// Reports USB devices plugged in and removed, from the device notifications that a
    /// message-only window receives. The window exists only while someone listens.
    /// </summary>
    public class NativeUsbEvents : INativeUsbEvents
    {
        private const Int32 WM_DEVICECHANGE = 0x0219;
        private const Int32 DBT_DEVICEARRIVAL = 0x8000;
        private const Int32 DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const Int32 DBT_DEVTYP_DEVICEINTERFACE = 5;
        private static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
        private static readonly Regex VidPidRegex = new Regex("VID_([0-9A-F]{4})&PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public Int32 dbcc_size;
            public Int32 dbcc_devicetype;
            public Int32 dbcc_reserved;
            public Guid dbcc_classguid;
            public Int16 dbcc_name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, ref DEV_BROADCAST_DEVICEINTERFACE filter, Int32 flags);

        [DllImport("user32.dll")]
        private static extern Boolean UnregisterDeviceNotification(IntPtr handle);

        private readonly Win32MessageLoop _messageLoop = new Win32MessageLoop("UsbEvents");
        private EventHandler<NativeUsbDevice> _deviceArrived;
        private EventHandler<NativeUsbDevice> _deviceRemoved;

        public event EventHandler<NativeUsbDevice> DeviceArrived
        {
            add { lock (this._messageLoop) { this._deviceArrived += value; this.UpdateWindow(); } }
            remove { lock (this._messageLoop) { this._deviceArrived -= value; this.UpdateWindow(); } }
        }

        public event EventHandler<NativeUsbDevice> DeviceRemoved
        {
            add { lock (this._messageLoop) { this._deviceRemoved += value; this.UpdateWindow(); } }
            remove { lock (this._messageLoop) { this._deviceRemoved -= value; this.UpdateWindow(); } }
        }

        private void UpdateWindow()
        {
            var isListened = (this._deviceArrived != null) || (this._deviceRemoved != null);
            if (isListened && !this._messageLoop.IsRunning)
            {
                var window = new NotificationWindow(this);
                this._messageLoop.Start(window.Create, window.Destroy);
            }
            else if (!isListened)
            {
                this._messageLoop.Stop();
            }
        }

        private void OnDeviceChange(Int32 change, IntPtr data)
        {
            if (((change != DBT_DEVICEARRIVAL) && (change != DBT_DEVICEREMOVECOMPLETE)) || (Marshal.ReadInt32(data, 4) != DBT_DEVTYP_DEVICEINTERFACE))
            {
                return;
            }

            // The name follows the size, type, reserved and class GUID fields, as in
            // \\?\USB#VID_2341&PID_0043#7583335303535#{a5dcbf10-...}; its first three parts are
            // the device instance id.
            var name = Marshal.PtrToStringUni(data + 28);
            var parts = name.Substring(4).Split('#');
            var device = new NativeUsbDevice { DeviceId = String.Join("\\", parts, 0, Math.Min(3, parts.Length)) };
            var match = VidPidRegex.Match(name);
            if (match.Success)
            {
                device.Vid = Convert.ToInt32(match.Groups[1].Value, 16);
                device.Pid = Convert.ToInt32(match.Groups[2].Value, 16);
            }
            // A USB serial device keeps its COM port name in its device parameters.
            if (Registry64.TryReadValue(Registry64Hive.LocalMachine, $@"SYSTEM\CurrentControlSet\Enum\{device.DeviceId}\Device Parameters", "PortName", out var portName))
            {
                device.SerialPortName = portName as String;
            }

            var handler = change == DBT_DEVICEARRIVAL ? this._deviceArrived : this._deviceRemoved;
            if (handler != null)
            {
                Helpers.BeginInvoke(handler, this, device);
            }
        }

        private sealed class NotificationWindow : NativeWindow
        {
            private static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

            private readonly NativeUsbEvents _owner;
            private IntPtr _notification;

            public NotificationWindow(NativeUsbEvents owner) => this._owner = owner;

            public void Create()
            {
                this.CreateHandle(new CreateParams { Parent = HWND_MESSAGE });
                var filter = new DEV_BROADCAST_DEVICEINTERFACE { dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE, dbcc_classguid = GUID_DEVINTERFACE_USB_DEVICE };
                filter.dbcc_size = Marshal.SizeOf(filter);
                this._notification = RegisterDeviceNotification(this.Handle, ref filter, 0);
            }

            public void Destroy()
            {
                UnregisterDeviceNotification(this._notification);
                this.DestroyHandle();
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_DEVICECHANGE)
                {
                    try
                    {
                        this._owner.OnDeviceChange(m.WParam.ToInt32(), m.LParam);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Error(ex, "Cannot handle USB device change");
                    }
                }
                base.WndProc(ref m);
            }
        }
    }
}
