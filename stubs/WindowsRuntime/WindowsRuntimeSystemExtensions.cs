// Stand-in for System.WindowsRuntimeSystemExtensions (System.Runtime.WindowsRuntime.dll), which is
// not in the net48 reference assemblies. Only AsTask(IAsyncOperation<TResult>), which
// NativeBluetoothDevice calls.
namespace System
{
    using System.Threading.Tasks;

    using global::Windows.Foundation;

    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source) => ((AsyncOperation<TResult>)source).Task;
    }
}
