/// <summary>
/// Translation shorthands on strings, usable in every file: "MENU.ACTIVE"._() is
/// Tr._("MENU.ACTIVE"); t() and Tr() are the same lookup under older names; text.__() is
/// Tr.__(text) for texts that may or may not be keys. See <see cref="TalGameCommon.Utils.Tr"/>.
/// </summary>
public static class TrStringExtensions
{
    public static string _(this string key)
    {
        return TalGameCommon.Utils.Tr._(key);
    }

    public static string __(this string text)
    {
        return TalGameCommon.Utils.Tr.__(text);
    }

    public static string t(this string key)
    {
        return TalGameCommon.Utils.Tr._(key);
    }

    public static string Tr(this string key)
    {
        return TalGameCommon.Utils.Tr._(key);
    }

    /// <summary>
    /// The first character in upper case and the rest in lower case, e.g. "sWORD" gives "Sword";
    /// null or empty gives an empty string.
    /// </summary>
    public static string UppercaseFirst(this string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return string.Empty;
        }
        return char.ToUpper(s[0]) + s.Substring(1).ToLower();
    }
}
