// Stand-in for the Standard Assets' CrossPlatformInput (namespace
// UnitySampleAssets.CrossPlatformInput): the virtual axes that on-screen controls (touch sticks,
// tilt) feed, read next to the engine's own Input axes. Only the members the client calls, plus
// SetAxis, through which such a control (here the start or a test) moves an axis. An axis no
// control has moved reads 0.
using System.Collections.Generic;

namespace UnitySampleAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        private static readonly Dictionary<string, float> virtualAxes = new Dictionary<string, float>();

        public static float GetAxisRaw(string name)
        {
            float value;
            lock (virtualAxes)
            {
                return virtualAxes.TryGetValue(name, out value) ? value : 0f;
            }
        }

        /// <summary>Moves the virtual axis name to value (-1..1).</summary>
        public static void SetAxis(string name, float value)
        {
            lock (virtualAxes)
            {
                virtualAxes[name] = value < -1f ? -1f : (value > 1f ? 1f : value);
            }
        }
    }
}
