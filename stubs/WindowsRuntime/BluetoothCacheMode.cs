// Stand-in for the UWP type Windows.Devices.Bluetooth.BluetoothCacheMode (Windows.winmd), which is not served for net48 here. Only what NativeBluetoothDevice calls.
namespace Windows.Devices.Bluetooth
{
    public enum BluetoothCacheMode
    {
        Cached = 0,
        Uncached = 1,
    }
}
