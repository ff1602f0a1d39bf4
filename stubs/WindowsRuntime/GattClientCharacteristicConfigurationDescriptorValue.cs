// Stand-in for the UWP type Windows.Devices.Bluetooth.GenericAttributeProfile.GattClientCharacteristicConfigurationDescriptorValue (Windows.winmd), which is not served for net48 here. Only what NativeBluetoothDevice calls.
namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None = 0,
        Notify = 1,
        Indicate = 2,
    }
}
