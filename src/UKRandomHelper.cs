using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Random picks built on UnityEngine.Random, so they follow the engine's seed.
/// </summary>
public static class UKRandomHelper
{
    private const string StringChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

    /// <summary>
    /// One element chosen uniformly; default(T) for an empty sequence.
    /// </summary>
    public static T PickRandom<T>(this IEnumerable<T> items)
    {
        IList<T> list = items as IList<T> ?? items.ToList();
        if (list.Count == 0)
        {
            return default(T);
        }
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// A random string of letters and digits, e.g. String(8) gives something like "k3ZpQ0aT".
    /// </summary>
    public static string String(int length)
    {
        var sb = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            sb.Append(StringChars[UnityEngine.Random.Range(0, StringChars.Length)]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Puts the elements in a random order in place (Fisher-Yates), e.g. to draw them one by one
    /// without repeats.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }
}
