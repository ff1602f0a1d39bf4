/*
 * Keeps key/value pairs in a thread-safe dictionary and tells a background task whenever a new key
 * is stored. The task's callback is given no item, so the callback has to take entries out with
 * TryRemove. Start must be called before the task runs the callback. Stop stops the task but keeps
 * the stored entries.
 */
namespace Zalbevan
{
   using System;
   using System.Collections.Concurrent;

   public class BackgroundDictionary<TKey, TValue>
   {
      private readonly BackgroundTask _backgroundTask;
      private readonly ConcurrentDictionary<TKey, TValue> _dictionary = new ConcurrentDictionary<TKey, TValue>();
      private readonly Action _onItamAddedAction;
      private readonly String _name;

      public BackgroundDictionary(Action onItamAddedAction, String name)
      {
         _onItamAddedAction = onItamAddedAction;
         _name = name;
         _backgroundTask = new BackgroundTask(this.QueueThreadProc, name);
      }

      public void Start() => _backgroundTask.Start();

      public void Stop() => _backgroundTask.Stop();

      public Boolean TryAdd(TKey key, TValue value)
      {
         // A duplicate key returns false without signalling, so the callback runs only for keys
         // that are actually new.
         if (_dictionary.TryAdd(key, value))
         {
            _backgroundTask.Signal();
            return true;
         }
         return false;
      }

      public Boolean TryRemove(TKey key, out TValue value)
      {
         var res = _dictionary.TryRemove(key, out value);
         return res;
      }

      private void QueueThreadProc()
      {
         Tracer.Verbose($"'{_name}': Item added");
         // A null callback is skipped, and then only the log line is written.
         _onItamAddedAction?.Invoke();
      }
   }
}
