using System;

namespace TalGameCommon.Data
{
    /// <summary>
    /// The fixed-step clock of an entity world: Delta seconds per step, the steps taken so far
    /// and the time they add up to.
    /// </summary>
    public class WorldClock
    {
        /// <summary>
        /// Seconds per step.
        /// </summary>
        public float Delta;

        /// <summary>
        /// Steps taken.
        /// </summary>
        public long Ticks;

        /// <summary>
        /// Seconds passed: Ticks times Delta.
        /// </summary>
        public double Time;

        /// <summary>
        /// Advances the clock by one step.
        /// </summary>
        public void OneStep()
        {
            Ticks++;
            Time += Delta;
        }
    }
}
