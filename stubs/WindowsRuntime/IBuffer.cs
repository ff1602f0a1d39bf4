// Stand-in for the UWP type Windows.Storage.Streams.IBuffer (Windows.winmd), which is not served for net48 here. Only what NativeBluetoothDevice calls.
namespace Windows.Storage.Streams
{
    using System;

    public interface IBuffer
    {
        UInt32 Length { get; }

        UInt32 Capacity { get; }
    }
}
