using System.Collections.Generic;

namespace TalGameCommon.Data.Item
{
    /// <summary>
    /// Reading number dictionaries (name to value) without checking for the key first.
    /// </summary>
    public static class NumberDictionaryUtils
    {
        /// <summary>
        /// The value of key, or defaultValue when the dictionary is null or lacks the key.
        /// </summary>
        public static float Get(this Dictionary<string, float> dictionary, string key, float defaultValue = 0f)
        {
            float value;
            if (dictionary != null && key != null && dictionary.TryGetValue(key, out value))
            {
                return value;
            }
            return defaultValue;
        }
    }
}
