/*
 * Measures wall-clock time since construction or the last Start. It can also record named
 * intervals, each measured from the previous step, and log them together as one trace. Start
 * resets both marks but does not clear the steps already recorded, so steps from before a restart
 * stay in the log.
 */
using System;
using System.Text;

namespace Zalbevan
{
    public class TimeElapsed
    {
        private long _startTicks;
        private long _stepTicks;

        private StringBuilder _stringBuilder;
           
        public const int TicksInMillisecond = 10000;

        public TimeElapsed()
        {
            this.Start();
        }

        public override string ToString() => $"{TotalMilliseconds:N0}";

        /// <summary>
        /// A difference of 25,000,000 ticks gives 2,500 ms.
        /// </summary>
        public long TotalMilliseconds => (DateTime.Now.Ticks - _startTicks) / TicksInMillisecond;

        public long TotalSeconds => this.TotalMilliseconds / 1000;

        public void Start()
        {
            _startTicks = DateTime.Now.Ticks;
            _stepTicks = _startTicks;
        }
        
        public void AddStep(string stepName)
        {
            var now = DateTime.Now;
            var ticks = now.Ticks;
            var ms = (ticks - _stepTicks) / TicksInMillisecond;
            _stepTicks = ticks;
            // The first step adds a blank line, so the traced text starts on a new line after the
            // trace prefix.
            if (_stringBuilder == null)
            { 
                _stringBuilder = new StringBuilder();
                _stringBuilder.AppendLine();
            }
            _stringBuilder.AppendLine($"{stepName}: {ms:N0} ms");
        }

        public void TraceSteps()
        {
            // If no step was ever added, nothing is traced.
            if (_stringBuilder != null)
            {
                Tracer.Trace(_stringBuilder.ToString());
            }
        }
    }
}
