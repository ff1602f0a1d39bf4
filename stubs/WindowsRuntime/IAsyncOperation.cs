// Stand-in for the UWP type Windows.Foundation.IAsyncOperation<TResult> (Windows.winmd), which is not served for net48 here. Only what NativeBluetoothDevice calls, reached through AsTask().
namespace Windows.Foundation
{
    public interface IAsyncOperation<TResult>
    {
    }
}
