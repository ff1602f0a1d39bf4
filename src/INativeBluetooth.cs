namespace Zalbevan
{
    using System;

    public interface INativeBluetooth
    {
        event EventHandler<NativeBluetoothConnectedEventArgs> DeviceConnected;
        event EventHandler<NativeBluetoothDisconnectedEventArgs> DeviceDisconnected;
        event EventHandler<NativeBluetoothDataReceivedEventArgs> DataReceived;

        /// <summary>
        /// The name and signal strength come from the scan that found the device and are passed
        /// on in DeviceConnected.
        /// </summary>
        Boolean Connect(String bluetoothAddress, String name, Int16 rawSignalStrengthInDBm);
        Boolean Send(String bluetoothAddress, Byte[] data);
        void Disconnect(String bluetoothAddress);
    }
}
