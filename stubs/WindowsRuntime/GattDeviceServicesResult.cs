// Stand-in for the UWP type Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceServicesResult (Windows.winmd), which is not served for net48 here. Only what NativeBluetoothDevice calls.
namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    using System;
    using System.Collections.Generic;

    public sealed class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            this.Status = status;
            this.Services = services;
        }

        public GattCommunicationStatus Status { get; }

        // Only a protocol error carries a code, which the stand-in device never gives.
        public Byte? ProtocolError => null;

        public IReadOnlyList<GattDeviceService> Services { get; }
    }
}
