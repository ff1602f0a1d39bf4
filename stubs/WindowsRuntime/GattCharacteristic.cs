// Stand-in for the UWP type Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic
// (Windows.winmd), which is not served for net48 here. What NativeBluetoothDevice calls, plus what
// the device side does: Written holds what the device took, Notify sends a value back.
namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    using System;
    using System.Collections.Generic;

    using Windows.Foundation;
    using Windows.Storage.Streams;

    public sealed class GattCharacteristic
    {
        private GattClientCharacteristicConfigurationDescriptorValue _configuration;

        internal GattCharacteristic(Guid uuid, GattDeviceService service)
        {
            this.Uuid = uuid;
            this.Service = service;
        }

        internal Guid Uuid { get; }

        public GattDeviceService Service { get; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        /// <summary>
        /// Each write the device took, in order.
        /// </summary>
        public List<Byte[]> Written { get; } = new List<Byte[]>();

        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue descriptorValue)
        {
            this._configuration = descriptorValue;
            return AsyncOperation<GattCommunicationStatus>.FromResult(this.GetStatus());
        }

        /// <summary>
        /// A write longer than the session allows is refused, as the device refuses it.
        /// </summary>
        public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value)
        {
            var status = this.GetStatus();
            if ((status == GattCommunicationStatus.Success) && (value.Length > this.Service.Session.MaxPduSize - 3))
            {
                status = GattCommunicationStatus.ProtocolError;
            }
            if (status == GattCommunicationStatus.Success)
            {
                lock (this.Written)
                {
                    this.Written.Add(((Windows.Storage.Streams.Buffer)value).Data);
                }
            }
            return AsyncOperation<GattCommunicationStatus>.FromResult(status);
        }

        /// <summary>
        /// The device sends a value; it arrives only while notifications are on.
        /// </summary>
        public void Notify(Byte[] data)
        {
            if (this._configuration == GattClientCharacteristicConfigurationDescriptorValue.Notify)
            {
                this.ValueChanged?.Invoke(this, new GattValueChangedEventArgs(new Windows.Storage.Streams.Buffer(data)));
            }
        }

        private GattCommunicationStatus GetStatus() => this.Service.Device.ConnectionStatus == BluetoothConnectionStatus.Connected ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable;
    }
}
