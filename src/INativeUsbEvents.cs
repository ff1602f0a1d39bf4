namespace Zalbevan
{
    using System;

    public interface INativeUsbEvents
    {
        /// <summary>
        /// The event argument is the device itself, not an EventArgs subclass.
        /// </summary>
        event EventHandler<NativeUsbDevice> DeviceArrived;
        event EventHandler<NativeUsbDevice> DeviceRemoved;
    }
}
