/*
 * Holds a device identifier, Vid, Pid and serial port name as settable properties.
 */
namespace Zalbevan
{
    using System;

    public class NativeUsbDevice
    {
        public String DeviceId { get; set; }
        public Int32 Vid { get; set; }
        public Int32 Pid { get; set; }
        public String SerialPortName { get; set; }
    }
}
