// Stand-in for the UWP type Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristicsResult (Windows.winmd), which is not served for net48 here. Only what NativeBluetoothDevice calls.
namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    using System;
    using System.Collections.Generic;

    public sealed class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            this.Status = status;
            this.Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; }

        // Only a protocol error carries a code, which the stand-in device never gives.
        public Byte? ProtocolError => null;

        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }
}
