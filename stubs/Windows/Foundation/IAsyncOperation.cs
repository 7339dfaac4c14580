// Stand-in for the WinRT async operation (Windows.Foundation.IAsyncOperation) and the net48 bridge
// that awaits it or turns it into a Task (System.WindowsRuntimeSystemExtensions).
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public interface IAsyncOperation<TResult>
    {
        Task<TResult> Operation { get; }
    }

    public interface IAsyncAction
    {
        Task Operation { get; }
    }

    /// <summary>
    /// An operation carried out by a task.
    /// </summary>
    public class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        public AsyncOperation(Task<TResult> task) { Operation = task; }
        public Task<TResult> Operation { get; }
        public static AsyncOperation<TResult> FromResult(TResult result) => new AsyncOperation<TResult>(Task.FromResult(result));
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> source) => source.Operation;
        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> source) => source.Operation.GetAwaiter();
        public static Task AsTask(this global::Windows.Foundation.IAsyncAction source) => source.Operation;
        public static TaskAwaiter GetAwaiter(this global::Windows.Foundation.IAsyncAction source) => source.Operation.GetAwaiter();
    }
}
