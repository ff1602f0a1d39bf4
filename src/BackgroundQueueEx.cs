/*
 * Wraps a queue that supports head insertion and replace-by-predicate, and hands each item to an
 * action on a background task. Every public write signals the task, and the task then drains the
 * whole queue. Stop also clears any pending items.
 */
namespace Zalbevan
{
   using System;

   public class BackgroundQueueEx<T>
   {
      private readonly ConcurrentQueueEx<T> _queue = new ConcurrentQueueEx<T>();
      private readonly BackgroundTask _backgroundTask;
      private readonly Action<T> _action;
      private readonly String _name;

      public BackgroundQueueEx(Action<T> action, String name)
      {
         _action = action;
         // The empty-string substitute is used only in log text; the task itself receives name
         // exactly as passed.
         _name = name ?? "";
         _backgroundTask = new BackgroundTask(this.QueueThreadProc, name);
      }

      public void Start() => _backgroundTask.Start();

      public void Stop()
      {
         _backgroundTask.Stop();
         // Clearing after stopping the task discards items that were queued but never processed.
         this.Clear();
      }

      public void Clear() => _queue.Clear();

      public void Enqueue(T item)
      {
         _queue.Enqueue(item);
         _backgroundTask.Signal();
      }

      public void RemoveAndEnqueue(T item, Predicate<T> match)
      {
         _queue.RemoveAndEnqueue(item, match);
         _backgroundTask.Signal();
      }

      public void AddToHead(T item)
      {
         _queue.AddToHead(item);
         _backgroundTask.Signal();
      }

      public void RemoveAndAddToHead(T item, Predicate<T> match)
      {
         _queue.RemoveAndAddToHead(item, match);
         _backgroundTask.Signal();
      }

      private void QueueThreadProc()
      {
         Tracer.Verbose($"'{_name}': Processing queue items");

         // The loop drains until TryDequeue fails, so a single signal can process items added by
         // several Enqueue calls.
         while (true)
         {
            if (!_queue.TryDequeue(out var item, out var itemsLeft))
            {
               Tracer.Verbose($"'{_name}': No more queue items");
               break;
            }
            Tracer.Verbose($"'{_name}': Processing queue item ({itemsLeft} left)");
            // Catching per item means one failing action is logged and the loop continues with the
            // remaining items.
            try
            {
               _action?.Invoke(item);
            }
            catch (Exception e)
            {
               Tracer.Warning(e, $"'{_name}': Processing queue item failed");
            }
         }
      }


   }
}
