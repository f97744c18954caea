using System;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Physics
{
    /// <summary>
    /// A rectangle that shrinks from MaxRect to MinRect at an even pace, starting at the game time
    /// BaseTime and taking ShrinkTime seconds, e.g. the safe area of a storm.
    /// </summary>
    public class ShrinkingBox
    {
        /// <summary>
        /// Game time the shrinking starts.
        /// </summary>
        public double BaseTime;

        /// <summary>
        /// Seconds the shrinking takes; 0 or less means the box is MinRect from BaseTime on.
        /// </summary>
        public float ShrinkTime;

        /// <summary>
        /// The rectangle before the shrinking.
        /// </summary>
        public Rect2 MaxRect;

        /// <summary>
        /// The rectangle after the shrinking.
        /// </summary>
        public Rect2 MinRect;

        /// <summary>
        /// The rectangle at gameTime: MaxRect up to BaseTime, MinRect from BaseTime + ShrinkTime,
        /// and the even blend in between.
        /// </summary>
        public Rect2 CalculateAt(double gameTime)
        {
            if (ShrinkTime <= 0f)
            {
                return gameTime < BaseTime ? MaxRect : MinRect;
            }
            double t = (gameTime - BaseTime) / ShrinkTime;
            return Rect2.Lerp(MaxRect, MinRect, (float)Math.Max(0.0, Math.Min(1.0, t)));
        }
    }
}
