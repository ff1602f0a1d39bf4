/*
 * Runs an action under a private monitor lock, waiting at most the given number of milliseconds
 * for it, and reports whether the action ran.
 */
namespace Zalbevan
{
    using System;
    using System.Threading;

    public class LockWithTimeout
    {
        private readonly Object _lockObject = new Object();

        public Boolean TryExecute(Int32 millisecondsTimeout, Action action)
        {
            action.CheckNullArgument(nameof(action));

            var lockTaken = false;
            try
            {
                Monitor.TryEnter(this._lockObject, millisecondsTimeout, ref lockTaken);
                if (lockTaken)
                {
                    try
                    {
                        // Exceptions from the action are traced and swallowed, so a true result
                        // means the lock was taken, not that the action succeeded.
                        action();
                    }
                    catch (Exception ex)
                    {
                        Tracer.Error(ex, "LockWithTimeout action failed");
                    }
                }
                else
                {
                    Tracer.Warning($"LockWithTimeout not taken in {millisecondsTimeout} ms");
                }
            }
            finally
            {
                // Exit runs only when TryEnter reported the lock as held. Monitor is reentrant, so
                // a nested call from the same thread also gets in.
                if (lockTaken)
                {
                    Monitor.Exit(this._lockObject);
                }
            }

            return lockTaken;
        }
    }
}
