/*
 * Runs an action on a long-running task each time it is signalled, until stopped. Signal sets a
 * wait event, and SignalDelayed sets it later through a one-shot timer. Loop waits on a per-start
 * stop event plus that wait event, runs the action once per wake and logs any exception. Several
 * signals that arrive before a wake yield one run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using JetBrains.Annotations;

namespace Zalbevan
{
    public sealed class BackgroundTask : IDisposable
    {
        public BackgroundTask([NotNull] Action action, [NotNull] String ownerName)
            : this(new EventWaitHandle(false, EventResetMode.AutoReset), action, ownerName)
        {
            this._action = action ?? throw new ArgumentNullException(nameof(action));
            this._ownerName = ownerName;

            this._delayTimer.AutoReset = false;
        }

        public BackgroundTask([NotNull] EventWaitHandle waitingResetEvent, [NotNull] Action action, [NotNull] String ownerName)
        {
            this._waitingResetEvent = waitingResetEvent;
            this._action = action ?? throw new ArgumentNullException(nameof(action));
            this._ownerName = ownerName;

            this._delayTimer.AutoReset = false;
            this._delayTimer.Elapsed += this.OnDelayTimerElapsed;
        }

        public void Dispose()
        {
            this.Stop();

            this._delayTimer.Dispose();
            this._waitingResetEvent.Dispose();
            this._runningResetEvent.Dispose();
        }

        public void Start()
        {
            // Each loop waits on its own stop event: a stop request that no loop consumed, such as
            // Stop called before Start, does not end the new loop, and a loop still inside the
            // action after Stop keeps its request and ends once the action returns.
            var runningResetEvent = this._runningResetEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            this._loopTask = Helpers.StartNewTask(() => this.Loop(runningResetEvent), TaskCreationOptions.LongRunning);
            this._loopTask.ConfigureAwait(false);
        }

        public void Stop()
        {
            this._runningResetEvent.Set();

            // If the loop is still inside the action after one second, Stop returns anyway, and
            // the loop ends once the action returns.
            this._loopTask?.Wait(1000);

            this._loopTask = null;
        }

        public Boolean IsRunning => !(this._loopTask?.IsCompleted ?? true);

        public void SignalDelayed(Int32 interval = 100)
        {
            // Only the first call starts the timer, and calls while it is pending neither restart
            // it nor change its interval. So SignalDelayed(100) followed 50 ms later by
            // SignalDelayed(500) gives one Signal, about 100 ms after the first call.
            if (!this._delayTimer.Enabled)
            {
                this._delayTimer.Interval = interval;
                this._delayTimer.Start();
            }
        }

        private void OnDelayTimerElapsed(Object sender, ElapsedEventArgs e) => this.Signal();

        public void Signal() => this._waitingResetEvent.Set();

        private void Loop(EventWaitHandle runningResetEvent)
        {
            Tracer.Trace($"Starting background loop ({this._ownerName})");

            // The stop event is at index 0, so when both events are set WaitAny reports the stop,
            // and the loop ends without another run.
            var waitHandles = new WaitHandle[] { runningResetEvent, this._waitingResetEvent };

            while (true)
            {
                if (WaitHandle.WaitAny(waitHandles) == 0)
                {
                    Tracer.Trace($"Ending background loop ({this._ownerName})");
                    break;
                }

                // WaitAny already clears an auto-reset handle. This Reset clears a manual-reset
                // handle passed to the second constructor, and it comes before the action so that
                // signals arriving during the run stay set.
                this._waitingResetEvent.Reset();

                try
                {
                    this._action?.Invoke();
                }
                catch (Exception ex)
                {
                    Tracer.Warning("Background action failed", ex);
                }
            }
        }

        private readonly EventWaitHandle _waitingResetEvent;
        private EventWaitHandle _runningResetEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        private readonly System.Timers.Timer _delayTimer = new System.Timers.Timer();

        private Task _loopTask;
        private readonly Action _action;
        private readonly String _ownerName;
    }
}
