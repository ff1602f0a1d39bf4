namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Bluetooth LE devices with the Nordic UART service, one NativeBluetoothDevice each, by the
    /// address the caller gives (hex digits, colons allowed).
    /// </summary>
    public class NativeBluetooth : INativeBluetooth
    {
        private readonly Dictionary<String, NativeBluetoothDevice> _devices = new Dictionary<String, NativeBluetoothDevice>(StringComparer.OrdinalIgnoreCase);

        public event EventHandler<NativeBluetoothConnectedEventArgs> DeviceConnected;
        public event EventHandler<NativeBluetoothDisconnectedEventArgs> DeviceDisconnected;
        public event EventHandler<NativeBluetoothDataReceivedEventArgs> DataReceived;

        public Boolean Connect(String bluetoothAddress, String name, Int16 rawSignalStrengthInDBm)
        {
            // A second connect to the same address starts over.
            this.Disconnect(bluetoothAddress);

            var device = new NativeBluetoothDevice();
            // Subscribed before connecting, so data sent right after the connection is not lost.
            device.DataReceived += (s, e) => this.DataReceived?.Invoke(this, new NativeBluetoothDataReceivedEventArgs(bluetoothAddress, e.Data));
            device.DeviceDisconnected += (s, e) => this.Remove(bluetoothAddress, device);

            if (!UInt64.TryParse(bluetoothAddress.Replace(":", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var address) || !device.Connect(address))
            {
                Tracer.Error($"Cannot connect to '{bluetoothAddress}'");
                device.Dispose();
                return false;
            }

            lock (this._devices)
            {
                this._devices[bluetoothAddress] = device;
            }
            this.DeviceConnected?.Invoke(this, new NativeBluetoothConnectedEventArgs(bluetoothAddress, name, rawSignalStrengthInDBm));
            return true;
        }

        public Boolean Send(String bluetoothAddress, Byte[] data)
        {
            NativeBluetoothDevice device;
            lock (this._devices)
            {
                this._devices.TryGetValue(bluetoothAddress, out device);
            }
            if (device == null)
            {
                Tracer.Error($"Not connected to '{bluetoothAddress}'");
                return false;
            }
            return device.Send(data);
        }

        public void Disconnect(String bluetoothAddress)
        {
            NativeBluetoothDevice device;
            lock (this._devices)
            {
                this._devices.TryGetValue(bluetoothAddress, out device);
            }
            if (device != null)
            {
                this.Remove(bluetoothAddress, device);
            }
        }

        /// <summary>
        /// Both a lost connection and a requested disconnect end here; only the device still
        /// held under the address is reported.
        /// </summary>
        private void Remove(String bluetoothAddress, NativeBluetoothDevice device)
        {
            lock (this._devices)
            {
                if (!this._devices.TryGetValue(bluetoothAddress, out var current) || (current != device))
                {
                    return;
                }
                this._devices.Remove(bluetoothAddress);
            }
            device.Dispose();
            this.DeviceDisconnected?.Invoke(this, new NativeBluetoothDisconnectedEventArgs(bluetoothAddress));
        }
    }
}
