/*
 * Helpers for fire-and-forget tasks and for tracing task lifetimes. _taskCount is shared by every
 * AddLogging call: it rises when logging is attached and falls when a task ends, and both events
 * go through Tracer.Error.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Zalbevan
{
    public static class TaskExtensions
    {
        private static Int32 _taskCount;

        public static void Forget(this Task task)
        {
            // A completed task that did not fault needs no observer. Any other task is awaited in
            // the background, so a later exception is caught and discarded.
            if ((task != null) && (!task.IsCompleted || task.IsFaulted))
            {
                _ = ForgetAwaited(task);
            }

            async Task ForgetAwaited(Task t)
            {
                try
                {
                    // No need to resume on the original SynchronizationContext, 
                    // so use ConfigureAwait(false)
                    await t.ConfigureAwait(false);
                }
                catch
                {
                    // Nothing to do here
                }
            }
        }

        /// <summary>
        /// The cast back returns the same instance, so the result keeps its Task&lt;T&gt; type; a
        /// null task gives null.
        /// </summary>
        public static Task<T> AddLogging<T>(this Task<T> task) => ((Task)task).AddLogging() as Task<T>;

        public static Task AddLogging(this Task task)
        {
            if (task == null)
            {
                Tracer.Warning("Cannot add logging to 'null' task");
                return null;
            }

            _ = Interlocked.Increment(ref _taskCount);

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine($"++++ TASK STARTED {task.Id}. Task count: {_taskCount}");

            // Skip this method and the call-site using AddLogging
            var stackTrace = new StackTrace();
            // Frame 0 is this method, so frames 1 to 5 at most are listed, each as declaring type,
            // method name and its parameters' text.
            for (var i = 1; i < Math.Min(6, stackTrace.FrameCount); i++)
            {
                var methodBase = stackTrace.GetFrame(i)?.GetMethod();
                if (methodBase != null)
                {
                    var parameters = "";
                    foreach (var parameter in methodBase.GetParameters())
                    {
                        if (!String.IsNullOrEmpty(parameters))
                        {
                            parameters += ", ";
                        }

                        parameters += $"{parameter}";
                    }

                    stringBuilder.AppendLine($"    {methodBase.DeclaringType?.FullName ?? "<None>"}.{methodBase.Name}({parameters})");
                }
            }

            Tracer.Error(stringBuilder.ToString());
            stringBuilder = null;

            // The continuation runs whether the task succeeds, faults or is canceled. The original
            // task is returned, not the continuation, so awaiting it does not wait for the end
            // message.
            task.ContinueWith(t =>
            {
                _ = Interlocked.Decrement(ref _taskCount);
                Tracer.Error($"++++ TASK ENDED {t.Id}. Task count: {_taskCount}");
            }, TaskScheduler.Default);

            return task;
        }
    }
}
