using TMPro;

/// <summary>
/// Extension methods on the TextMeshPro text component, kept apart from UKExtensions because they
/// need the TMPro package.
/// </summary>
public static class UKTextMeshProExtensions
{
    /// <summary>
    /// Sets the text to string.Format(format, args) unless it already reads so, like
    /// UnityUIHelper.SetTextFormat.
    /// </summary>
    public static void SetTextFormat(this TextMeshProUGUI text, string format, params object[] args)
    {
        string s = string.Format(format, args);
        if (text != null && text.text != s)
        {
            text.text = s;
        }
    }
}
