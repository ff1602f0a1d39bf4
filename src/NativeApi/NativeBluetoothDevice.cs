using System;
using System.Linq;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Zalbevan
{
    using System.Threading;

    /// <summary>
    /// Data is null for disconnect notifications.
    /// </summary>
    class NativeBluetoothDeviceEventArgs : EventArgs
    {
        public UInt64 BluetoothAddress { get; }
        public Byte[] Data { get; }

        public NativeBluetoothDeviceEventArgs(UInt64 bluetoothAddress, Byte[] data)
        {
            this.BluetoothAddress = bluetoothAddress;
            this.Data = data;
        }
    }

    partial class NativeBluetoothDevice : IDisposable
    {
        public event EventHandler<NativeBluetoothDeviceEventArgs> DataReceived;
        public event EventHandler<NativeBluetoothDeviceEventArgs> DeviceDisconnected;

        private UInt64 _bluetoothAddress;
        private BluetoothLEDevice _device;
        private GattDeviceService _service;

        private GattCharacteristic _characteristicRx;
        private GattCharacteristic _characteristicTx;

        private bool _isDisposed;

        /// <summary>
        /// Blocks the calling thread on every async step; any failure calls Disconnect and returns
        /// false, leaving nothing half-connected.
        /// </summary>
        public Boolean Connect(UInt64 bluetoothAddress)
        {
            Tracer.Trace($"Connecting to {bluetoothAddress}");
            this._device = BluetoothLEDevice.FromBluetoothAddressAsync(bluetoothAddress).AsTask().GetAwaiter().GetResult();
            if (this._device == null)
            {
                Tracer.Error("Cannot get device");
                this.Disconnect();
                return false;
            }

            Tracer.Trace("Device OK. Getting service...");
            // Cached mode reads services and characteristics from the system cache where possible
            // instead of querying the device each time.
            var bluetoothCacheMode = BluetoothCacheMode.Cached;
            var results = this._device.GetGattServicesForUuidAsync(
                new Guid("6E400001-B5A3-F393-E0A9-E50E24DCCA9E"),
                bluetoothCacheMode).AsTask().GetAwaiter().GetResult();
            if (results.Status != GattCommunicationStatus.Success)
            {
                Tracer.Error($"Cannot get service: {results.Status}, error {results.ProtocolError.GetValueOrDefault()}");
                this.Disconnect();
                return false;
            }
            // Exactly one matching service is required; zero or several are both treated as
            // failure.
            this._service = results.Services.Count == 1 ? results.Services[index: 0] : null;
            if (this._service == null)
            {
                Tracer.Error($"{results.Services.Count} services found");
                foreach (var service in results.Services)
                {
                    service.Dispose();
                }
                this.Disconnect();
                return false;
            }

            Tracer.Trace("Service OK. Getting RX characteristics...");
            var resultsRx = this._service.GetCharacteristicsForUuidAsync(
                new Guid("6E400002-B5A3-F393-E0A9-E50E24DCCA9E"),
                bluetoothCacheMode).AsTask().GetAwaiter().GetResult();
            if (resultsRx.Status != GattCommunicationStatus.Success)
            {
                Tracer.Error($"Cannot get RX characteristics: {resultsRx.Status}, error {resultsRx.ProtocolError.GetValueOrDefault()}");
                this.Disconnect();
                return false;
            }
            this._characteristicRx = resultsRx.Characteristics.Count == 1 ? resultsRx.Characteristics[index: 0] : null;
            if (this._characteristicRx == null)
            {
                Tracer.Error($"{resultsRx.Characteristics.Count} RX characteristics found");
                this.Disconnect();
                return false;
            }

            Tracer.Trace("RX characteristics OK. Getting TX characteristics...");
            var resultsTx = this._service.GetCharacteristicsForUuidAsync(
                new Guid("6E400003-B5A3-F393-E0A9-E50E24DCCA9E"),
                bluetoothCacheMode).AsTask().GetAwaiter().GetResult();
            if (resultsTx.Status != GattCommunicationStatus.Success)
            {
                Tracer.Error($"Cannot get TX characteristics: {resultsTx.Status}, error {resultsTx.ProtocolError.GetValueOrDefault()}");
                this.Disconnect();
                return false;
            }
            this._characteristicTx = resultsTx.Characteristics.Count == 1 ? resultsTx.Characteristics[index: 0] : null;
            if (this._characteristicTx == null)
            {
                Tracer.Error($"{resultsTx.Characteristics.Count} TX characteristics found");
                this.Disconnect();
                return false;
            }

            Tracer.Trace("TX characteristics OK. Configuring TX characteristics...");
            // The handler is attached before notifications are enabled so no early value is
            // missed; the notify status is only logged, not checked.
            this._characteristicTx.ValueChanged += this.OnCharacteristicTxValueChanged;
            var status = this._characteristicTx.WriteClientCharacteristicConfigurationDescriptorAsync(
                GattClientCharacteristicConfigurationDescriptorValue.Notify).AsTask().GetAwaiter().GetResult();
            Tracer.Trace($"Require Notify status {status}");

            this._bluetoothAddress = bluetoothAddress;
            this._device.ConnectionStatusChanged += this.OnDeviceConnectionStatusChanged;
            
            // A fixed 2-second wait before reporting success; callers are blocked for it.
            Thread.Sleep(2000);
            Tracer.Trace($"Connected to {bluetoothAddress}");
            return true;
        }

        public Boolean Send(Byte[] data)
        {
            if (this._characteristicRx == null)
            {
                Tracer.Error("RX characteristics not set");
                return false;
            }

            var dataLength = data.Length;
            // Each write carries the PDU size minus 3 bytes of ATT header, e.g. a 23-byte PDU
            // gives 20-byte chunks, so 45 bytes go as 20, 20 and 5.
            var chunkSize = this._characteristicRx.Service.Session.MaxPduSize - 3;

            Tracer.Trace($"Sending {dataLength} bytes in {chunkSize} byte chunks");
            // An empty array sends nothing and still returns true.
            for (var i = 0; i < dataLength; i += chunkSize)
            {
                var size = Math.Min(dataLength - i, chunkSize);
                using (var dataWriter = new DataWriter())
                {
                    var chunk = new Byte[size];
                    Array.Copy(data, i, chunk, 0, size);
                    dataWriter.WriteBytes(chunk);

                    var buffer = dataWriter.DetachBuffer();
                    try
                    {
                        var status = this._characteristicRx.WriteValueAsync(buffer).AsTask().GetAwaiter().GetResult();
                        if (status != GattCommunicationStatus.Success)
                        {
                            // Stops at the first failed chunk; earlier chunks stay sent and are
                            // not undone.
                            Tracer.Error($"Cannot send message {i}/{size}: {status}");
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.Error(ex, $"Cannot send message {i}/{size}");
                        return false;
                    }
                }
            }

            Tracer.Trace($"Sent {dataLength} bytes");
            return true;
        }

        /// <summary>
        /// Fires for every status change; only a transition to Disconnected is passed on.
        /// </summary>
        private void OnDeviceConnectionStatusChanged(BluetoothLEDevice sender, Object e)
        {
            Tracer.Verbose($"Disconnect from {this._bluetoothAddress}");
            if ((this._device == null) || (this._device.ConnectionStatus != BluetoothConnectionStatus.Disconnected))
            {
                return;
            }
            var handler = this.DeviceDisconnected;
            if (handler != null)
            {
                Helpers.BeginInvoke(handler, this, new NativeBluetoothDeviceEventArgs(this._bluetoothAddress, null));
            }
        }

        private void OnCharacteristicTxValueChanged(GattCharacteristic sender, GattValueChangedEventArgs e)
        {
            Tracer.Verbose($"Received {e.CharacteristicValue.Length}/{e.CharacteristicValue.Capacity} from {this._bluetoothAddress}");
            using (var dataReader = DataReader.FromBuffer(e.CharacteristicValue))
            {
                var data = new byte[e.CharacteristicValue.Length];
                dataReader.ReadBytes(data);
                Tracer.Verbose($"{this.DataReceived != null}");
                // Unlike the other events, this one is invoked synchronously on the Bluetooth
                // callback thread.
                this.DataReceived?.Invoke(this, new NativeBluetoothDeviceEventArgs(this._bluetoothAddress, data));
            }
        }

        public void Dispose()
        {
            if (!this._isDisposed)
            {
                this.Disconnect();
                // Clearing the events after Disconnect drops all subscribers so later callbacks
                // reach no one; repeated calls do nothing.
                this.DataReceived = null;
                this.DeviceDisconnected = null;
                this._isDisposed = true;
            }
        }
    }
}
