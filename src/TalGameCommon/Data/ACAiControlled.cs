using Artemis.Interface;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data
{
    /// <summary>
    /// Makes a character wander: it waits a random time up to IdleTime, then walks at Speed to a
    /// random point within Radius of Center, and starts over.
    /// </summary>
    public class ACAiControlled : IComponent
    {
        public Vec2 Center = Vec2.Zero;

        /// <summary>
        /// The area the characters of ArtemisTest are spawned in.
        /// </summary>
        public float Radius = 15.0f;

        /// <summary>
        /// Units per second.
        /// </summary>
        public float Speed = 2.0f;

        /// <summary>
        /// Longest wait between two walks, in seconds.
        /// </summary>
        public float IdleTime = 2.0f;

        /// <summary>
        /// Where the character walks to, while IsWalking.
        /// </summary>
        public Vec2 Target;

        public bool IsWalking;

        /// <summary>
        /// World time (WorldClock.Time) at which the wait ends.
        /// </summary>
        public double IdleUntil;
    }
}
