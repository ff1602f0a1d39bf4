// Stand-in for the UWP type Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceService
// (Windows.winmd), which is not served for net48 here. Only what NativeBluetoothDevice calls.
namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Windows.Foundation;

    public sealed class GattDeviceService : IDisposable
    {
        private readonly List<GattCharacteristic> _characteristics = new List<GattCharacteristic>();

        internal GattDeviceService(Guid uuid, BluetoothLEDevice device, UInt16 maxPduSize, IEnumerable<Guid> characteristicUuids)
        {
            this.Uuid = uuid;
            this.Device = device;
            this.Session = new GattSession(maxPduSize);
            this._characteristics.AddRange(characteristicUuids.Select(characteristicUuid => new GattCharacteristic(characteristicUuid, this)));
        }

        internal Guid Uuid { get; }

        internal BluetoothLEDevice Device { get; }

        internal IEnumerable<GattCharacteristic> Characteristics => this._characteristics;

        public GattSession Session { get; }

        /// <summary>
        /// cacheMode is ignored here, unlike Windows, where Uncached queries the device again.
        /// </summary>
        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid, BluetoothCacheMode cacheMode)
            => AsyncOperation<GattCharacteristicsResult>.FromResult(new GattCharacteristicsResult(GattCommunicationStatus.Success, this._characteristics.Where(c => c.Uuid == characteristicUuid).ToList()));

        public void Dispose()
        {
        }
    }
}
