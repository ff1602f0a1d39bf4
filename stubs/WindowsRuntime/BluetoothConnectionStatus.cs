// Stand-in for the UWP type Windows.Devices.Bluetooth.BluetoothConnectionStatus (Windows.winmd), which is not served for net48 here. Only what NativeBluetoothDevice calls.
namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected = 0,
        Connected = 1,
    }
}
