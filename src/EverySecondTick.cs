/*
 * Turns tick counts into whole commands, carrying the remainder between calls made less than 500
 * ms apart.
 */
using System;

namespace Zalbevan
{
    public class EverySecondTick
    {
        public EverySecondTick(Int32 ticksPerCommand)
        {
            this._ticksPerCommand = ticksPerCommand;
        }

        public Boolean UpdateTicks(ref Int32 ticks)
        {
            var now = DateTime.Now;
            var deltaTime = now - this._lastTickTime;
            var secondsSinceLastTick = deltaTime.TotalMilliseconds;

            this._lastTickTime = now;

            if (secondsSinceLastTick < 500)
            {
                ticks += this._remainingTicks;
            }
            else if (Math.Abs(ticks) < this._ticksPerCommand)
            {
                // After a pause of 500 ms or more, a count below one command is raised to one.
                // With 2 ticks per command, 1 becomes 2 and yields 1 command, while a quick
                // following 1 yields 0 and keeps remainder 1.
                ticks = this._ticksPerCommand * Math.Sign(ticks);
            }

            this._remainingTicks = ticks % this._ticksPerCommand;
            ticks /= this._ticksPerCommand;

            return ticks != 0;
        }

        private Int32 _ticksPerCommand = 2;
        private DateTime _lastTickTime = DateTime.Now;
        private Int32 _remainingTicks = 0;
    }
}
