using System;
using ProtoBuf;

namespace TalGameCommon.Data.Core
{
    /// <summary>
    /// An RGBA colour with components from 0 to 1, as the server sends it (e.g. for debug
    /// figures).
    /// </summary>
    [ProtoContract]
    public struct Col4
    {
        [ProtoMember(1)]
        public float R;

        [ProtoMember(2)]
        public float G;

        [ProtoMember(3)]
        public float B;

        [ProtoMember(4)]
        public float A;

        public static readonly Col4 Black = new Col4(0f, 0f, 0f, 1f);
        public static readonly Col4 Red = new Col4(1f, 0f, 0f, 1f);
        public static readonly Col4 Green = new Col4(0f, 1f, 0f, 1f);
        public static readonly Col4 Yellow = new Col4(1f, 0.92f, 0.016f, 1f);

        public Col4(float r, float g, float b, float a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        /// <summary>
        /// A copy of this colour with the alpha set to a.
        /// </summary>
        public Col4 SetA(float a)
        {
            return new Col4(R, G, B, a);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "RGBA({0:0.###}, {1:0.###}, {2:0.###}, {3:0.###})", R, G, B, A);
        }
    }
}
