using System;

namespace TalGameCommon.Data
{
    /// <summary>
    /// A double value together with its maximum, e.g. the elapsed and the total time of a cast.
    /// </summary>
    public struct CappedValueDouble
    {
        public readonly double Value;
        public readonly double Max;

        public CappedValueDouble(double value, double max)
        {
            this.Value = value;
            this.Max = max;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##}/{1:0.##}", Value, Max);
        }
    }
}
