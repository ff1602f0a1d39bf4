// Stand-in for the UWP type Windows.Devices.Bluetooth.BluetoothLEDevice (Windows.winmd), which is
// not served for net48 here: a device in range that connects when its services are asked for and
// takes writes. What NativeBluetoothDevice calls, plus the device side: Add puts a device in range,
// GetCharacteristic reaches its characteristics, Disconnect drops the link.
namespace Windows.Devices.Bluetooth
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;

    using Windows.Devices.Bluetooth.GenericAttributeProfile;
    using Windows.Foundation;

    public sealed class BluetoothLEDevice : IDisposable
    {
        private static readonly ConcurrentDictionary<UInt64, BluetoothLEDevice> _devicesInRange = new ConcurrentDictionary<UInt64, BluetoothLEDevice>();

        private readonly GattDeviceService _service;

        private BluetoothLEDevice(UInt16 maxPduSize, Guid serviceUuid, Guid[] characteristicUuids)
            => this._service = new GattDeviceService(serviceUuid, this, maxPduSize, characteristicUuids);

        /// <summary>
        /// A device with one service and its characteristics, found at the address from now on.
        /// </summary>
        public static BluetoothLEDevice Add(UInt64 bluetoothAddress, UInt16 maxPduSize, Guid serviceUuid, params Guid[] characteristicUuids)
            => _devicesInRange[bluetoothAddress] = new BluetoothLEDevice(maxPduSize, serviceUuid, characteristicUuids);

        public GattCharacteristic GetCharacteristic(Guid characteristicUuid) => this._service.Characteristics.First(c => c.Uuid == characteristicUuid);

        public BluetoothConnectionStatus ConnectionStatus { get; private set; }

        public event TypedEventHandler<BluetoothLEDevice, Object> ConnectionStatusChanged;

        /// <summary>
        /// Null when no device is in range at the address, as on Windows.
        /// </summary>
        public static IAsyncOperation<BluetoothLEDevice> FromBluetoothAddressAsync(UInt64 bluetoothAddress)
            => AsyncOperation<BluetoothLEDevice>.FromResult(_devicesInRange.TryGetValue(bluetoothAddress, out var device) ? device : null);

        /// <summary>
        /// Asking for services opens the connection.
        /// </summary>
        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid, BluetoothCacheMode cacheMode)
        {
            this.ConnectionStatus = BluetoothConnectionStatus.Connected;
            var services = this._service.Uuid == serviceUuid ? new[] { this._service } : new GattDeviceService[0];
            return AsyncOperation<GattDeviceServicesResult>.FromResult(new GattDeviceServicesResult(GattCommunicationStatus.Success, services));
        }

        /// <summary>
        /// The device drops the link, as when it goes out of range or off.
        /// </summary>
        public void Disconnect()
        {
            this.ConnectionStatus = BluetoothConnectionStatus.Disconnected;
            this.ConnectionStatusChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Releasing the last reference closes the connection, without a status event.
        /// </summary>
        public void Dispose() => this.ConnectionStatus = BluetoothConnectionStatus.Disconnected;
    }
}
