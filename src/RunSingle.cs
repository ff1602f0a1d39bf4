/*
 * Runs an action only if no other call on the same instance is running. A call that finds the lock
 * held returns at once, and its action is dropped, not queued.
 */
namespace Zalbevan
{
    using System;
    using System.Threading;

    public class RunSingle
    {
        private readonly Object _lockObject = new Object();

        public void Execute(Action action) => this.Execute(action, -1);

        public void Execute(Action action, Int32 millisecondsDelay)
        {
            if (action != null && Monitor.TryEnter(this._lockObject, 0))
            {
                try
                {
                    // The delay is slept while the lock is held, so calls that arrive during it
                    // are dropped too; -1, the default, skips it.
                    if (millisecondsDelay >= 0)
                    {
                        Thread.Sleep(millisecondsDelay);
                    }
                    action();
                }
                finally
                {
                    Monitor.Exit(this._lockObject);
                }
            }
        }
    }
}
