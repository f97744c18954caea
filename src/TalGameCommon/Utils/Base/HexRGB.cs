using UnityEngine;

namespace TalGameCommon.Utils.Base
{
    /// <summary>
    /// Colours as hex texts for rich text colour tags.
    /// </summary>
    public static class HexRGB
    {
        /// <summary>
        /// "#RRGGBB" of a colour, alpha ignored, e.g. Color.red gives "#FF0000". Channels are
        /// clamped to 0..1 and rounded.
        /// </summary>
        public static string ColorToHex(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", ToByte(color.r), ToByte(color.g), ToByte(color.b));
        }

        private static int ToByte(float channel)
        {
            return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
        }
    }
}
