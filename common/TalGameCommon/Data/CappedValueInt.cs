using System;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// A whole-numbered value kept between a minimum and a maximum, such as health or energy.
    /// The numbers are stored as integers; the accessors use float so the value can be shown,
    /// compared and changed together with the float values of the game.
    /// </summary>
    [ProtoContract]
    public struct CappedValueInt
    {
        [ProtoMember(1)]
        private int min;

        [ProtoMember(2)]
        private int max;

        [ProtoMember(3)]
        private int value;

        /// <summary>
        /// A value between min and max; value is kept within them.
        /// </summary>
        public CappedValueInt(int min, int value, int max)
        {
            this.min = min;
            this.max = max;
            this.value = 0;
            this.value = Clamp(value);
        }

        public float Min
        {
            get { return min; }
        }

        public float Max
        {
            get { return max; }
        }

        /// <summary>
        /// The current value. Setting it rounds to the nearest whole number and keeps it within
        /// Min and Max.
        /// </summary>
        public float Value
        {
            get { return value; }
            set { this.value = Clamp((int)Math.Round(value)); }
        }

        /// <summary>
        /// The current value itself, as opposed to <see cref="ValueRelative"/>.
        /// </summary>
        public float ValueAbsolute
        {
            get { return value; }
        }

        /// <summary>
        /// Where the value stands between Min (0) and Max (1); 0 when Min and Max are equal.
        /// </summary>
        public float ValueRelative
        {
            get { return max > min ? (float)(value - min) / (max - min) : 0f; }
        }

        /// <summary>
        /// Sets the limits and the value at once; the value is kept within the new limits.
        /// </summary>
        public void Set(float min, float value, float max)
        {
            this.min = (int)Math.Round(min);
            this.max = (int)Math.Round(max);
            this.value = Clamp((int)Math.Round(value));
        }

        private int Clamp(int v)
        {
            if (v > max) v = max;
            if (v < min) v = min;
            return v;
        }

        public override string ToString()
        {
            return string.Format("{0}/{1}", value, max);
        }
    }
}
