// Stand-in for the UWP type Windows.Devices.Bluetooth.GenericAttributeProfile.GattSession (Windows.winmd), which is not served for net48 here. Only what NativeBluetoothDevice calls.
namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    using System;

    public sealed class GattSession
    {
        internal GattSession(UInt16 maxPduSize) => this.MaxPduSize = maxPduSize;

        public UInt16 MaxPduSize { get; }
    }
}
