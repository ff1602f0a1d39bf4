// Part of the stand-in for the UWP async types (Windows.winmd): the operation behind
// IAsyncOperation<TResult>, a finished or running Task.
namespace Windows.Foundation
{
    using System.Threading.Tasks;

    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        public AsyncOperation(Task<TResult> task) => this.Task = task;

        public Task<TResult> Task { get; }

        public static IAsyncOperation<TResult> FromResult(TResult result) => new AsyncOperation<TResult>(System.Threading.Tasks.Task.FromResult(result));
    }
}
