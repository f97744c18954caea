using System;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// A float value with the limits it moves between, such as a body's current determination.
    /// Unlike <see cref="CappedValueInt"/> the value is stored as sent and not clamped, so a
    /// value that arrives before its limits is not lost.
    /// </summary>
    [ProtoContract]
    public struct CappedValueFloat
    {
        [ProtoMember(1)]
        public float Min;

        [ProtoMember(2)]
        public float Max;

        [ProtoMember(3)]
        public float Value;

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##}/{1:0.##}", Value, Max);
        }
    }
}
