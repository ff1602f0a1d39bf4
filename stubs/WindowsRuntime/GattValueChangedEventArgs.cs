// Stand-in for the UWP type Windows.Devices.Bluetooth.GenericAttributeProfile.GattValueChangedEventArgs (Windows.winmd), which is not served for net48 here. Only what NativeBluetoothDevice calls.
namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    using Windows.Storage.Streams;

    public sealed class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer characteristicValue) => this.CharacteristicValue = characteristicValue;

        public IBuffer CharacteristicValue { get; }
    }
}
