/*
 * Runs a caller-supplied action on each queued item from one background loop. Enqueue adds to a
 * concurrent queue and then signals the BackgroundTask, whose loop calls QueueThreadProc to drain
 * the queue until it is empty. Items enqueued before Start wait, since the pending signal wakes
 * the loop once it has started.
 */
using System;
using System.Collections.Concurrent;
using System.Timers;
using JetBrains.Annotations;

namespace Zalbevan
{
    public class BackgroundQueue<T>
    {
        public BackgroundQueue([NotNull] Action<T> action, [NotNull] String ownerName)
        {
            this._action = action;
            this._ownerName = ownerName;
            this._backgroundTask = new BackgroundTask(this.QueueThreadProc, ownerName);
        }

        public void Start() => this._backgroundTask.Start();

        public void Stop() => this._backgroundTask.Stop();

        public void Enqueue(T item)
        {
            this._queue.Enqueue(item);
            // Adding before signalling ensures that the drain this signal wakes can see the item.
            this._backgroundTask.Signal();
        }

        private void QueueThreadProc()
        {
            Tracer.Verbose($"'{this._ownerName}': Reading queue items");

            while (true)
            {
                if (!this._queue.TryDequeue(out var item))
                {
                    Tracer.Verbose($"'{this._ownerName}': No more queue items");
                    break;
                }

                Tracer.Verbose($"'{this._ownerName}': Processing queue item ({this._queue.Count})");

                try
                {
                    this._action?.Invoke(item);
                }
                catch (Exception ex)
                {
                    // A failing item is logged and dropped, and draining continues with the next
                    // one.
                    Tracer.Warning(ex, $"'{this._ownerName}': Processing queue item failed");
                }
            }
        }

        private readonly BackgroundTask _backgroundTask;
        private readonly Action<T> _action;
        private readonly String _ownerName;
        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();
    }
}
