using System;
using System.Collections.Generic;
using System.Globalization;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// A number of a skill (energy cost, cast time, a radius, ...) that depends on how many skill
    /// points are spent on the skill: ByPoints[n] is the value with n points. Points beyond the
    /// list use its last entry; an empty list means 0.
    /// </summary>
    [ProtoContract]
    public class SkillPointsValue
    {
        [ProtoMember(1, OverwriteList = true)]
        public List<float> ByPoints = new List<float>();

        /// <summary>
        /// The value with skillPoints points spent.
        /// </summary>
        public float Get(int skillPoints)
        {
            if (ByPoints == null || ByPoints.Count == 0)
            {
                return 0f;
            }
            int index = Math.Max(0, Math.Min(skillPoints, ByPoints.Count - 1));
            return ByPoints[index];
        }

        /// <summary>
        /// The values with no points and with all points spent, e.g. "2-4", or a single number
        /// when they are equal.
        /// </summary>
        public string ToRangeString()
        {
            float first = Get(0);
            float last = ByPoints != null && ByPoints.Count > 0 ? ByPoints[ByPoints.Count - 1] : 0f;
            if (first == last)
            {
                return Format(first);
            }
            return string.Format("{0}-{1}", Format(first), Format(last));
        }

        /// <summary>
        /// Same as <see cref="ToRangeString"/>.
        /// </summary>
        public override string ToString()
        {
            return ToRangeString();
        }

        /// <summary>
        /// A value as shown to the player: at most two decimals, no trailing zeros.
        /// </summary>
        public static string Format(float value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}
