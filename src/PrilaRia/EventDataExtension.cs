/*
 * Typed readers for Photon event parameters keyed by ParameterCode cast to byte. Each returns the
 * supplied default when the key is absent and otherwise casts the stored object to the requested
 * type.
 */
using ExitGames.Client.Photon;
using TalGame.Common;

namespace PrilaRia
{
    public static class EventDataExtension
    {
        public static T Get<T>(this EventData ev, ParameterCode code, T defaultValue)
        {
            if (ev.Parameters.ContainsKey((byte) code))
            {
                // A present key holding another type throws InvalidCastException, and a null value
                // cast to a value type T throws NullReferenceException.
                return (T) ev.Parameters[(byte) code];
            }
            return defaultValue;
        }

        public static int GetInt(this EventData ev, ParameterCode code, int defaultValue = 0)
        {
            object val;
            // Unboxing requires the stored object to be exactly an int; a boxed short or long
            // throws instead of converting.
            return ev.Parameters.TryGetValue((byte) code, out val) ? (int) val : defaultValue;
        }

        public static float GetFloat(this EventData ev, ParameterCode code, float defaultValue)
        {
            object val;
            return ev.Parameters.TryGetValue((byte) code, out val) ? (float) val : defaultValue;
        }

        public static string GetString(this EventData ev, ParameterCode code, string defaultValue = null)
        {
            object val;
            return ev.Parameters.TryGetValue((byte) code, out val) ? (string) val : defaultValue;
        }
    }
}
