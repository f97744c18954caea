using UnityEngine;

/// <summary>
/// PlayerPrefs for value types the engine does not store itself. A bool is kept as the int 1 or 0.
/// </summary>
public static class UKPlayerPrefs
{
    public static bool GetBool(string key, bool defaultValue)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            return defaultValue;
        }
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    }

    public static void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }
}
