/*
 * Base for components that show a translated string. Subclasses call Setup with a key, which looks
 * up Group.Key through Tr._ and hands the result to SetTranslation. Depending on two flags, Setup
 * also subscribes to language-change and key-change messages that repeat the lookup. SuggestKey is
 * a standalone helper that derives a key-style string from free text.
 */
using System.Text;
using TalGameCommon.Utils;
using UnityEngine;

/// <summary>
///     Translate UI component (Unity Text or TextMeshPro)  
///     Translate only once! (or when global language changed)  
/// </summary>
public abstract class UITranslateAbstract : MonoBehaviour
{
    [TextArea(minLines: 1, maxLines: 3)]
    public string MasterText;
    public string Context;
    public string Group;
    public int MaxLength;
    
    private string key;
    public string CompleteKey
    {
        get
        {
            // Example: Group "MENU" and key "PLAY" give "MENU.PLAY"; a null Group gives ".PLAY".
            return string.Format("{0}.{1}", Group, Key);
        }
    }
    public string Key
    {
        get
        {
            return key;
        }
    }
    public bool IsRefreshOnKeyChange;
    public bool IsRefreshOnLangChange = true;
    
    #region Utility functions

    /// <summary>
    /// Example: "Hello  world-2!" is uppercased to "HELLO  WORLD-2!". Letters A–Z, digits and '_'
    /// are kept, spaces become '_' and everything else is dropped, giving "HELLO__WORLD2", which is
    /// collapsed to "HELLO_WORLD2".
    /// </summary>
    public static string SuggestKey(string s)
    {
        var r = new StringBuilder();
        var u = s.ToUpper();
        for (int i = 0; i < u.Length; i++)
        {
            switch (u[i])
            {
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                case 'A': case 'B': case 'C': case 'D': case 'E': case 'F': case 'G': case 'H': case 'I': case 'J': case 'K': case 'L':
                case 'M': case 'N': case 'O': case 'P': case 'Q': case 'R': case 'S': case 'T': case 'U': case 'V': case 'W': case 'X':
                case 'Y': case 'Z':
                case '_':
                    r.Append(u[i]);
                    break;
                case ' ':
                    r.Append('_');
                    break;
            }
        }
        string key = r.ToString();
        // Repeats until no "__" is left, so any run of underscores or spaces ends up as a single
        // '_'. Leading and trailing underscores are kept.
        while(key.Contains("__"))
            key = key.Replace("__", "_");
        
        return key;
    }
    #endregion
    
    /// <summary>
    /// Group is assigned before delegating, so CompleteKey already uses the new group in the first
    /// lookup.
    /// </summary>
    protected void Setup(string key, string group)
    {
        this.Group = group;
        this.Setup(key);
    }
    protected void Setup(string key)
    {
        this.key = key;
        // The translation is applied immediately, before any subscription, so the component shows
        // text even if no message ever arrives.
        SetTranslation(Tr._(CompleteKey));

        // Both flags are read only here, so changing them after Setup has no effect. Each call to
        // Setup adds new listeners rather than replacing earlier ones.
        if (IsRefreshOnLangChange)
            UKMessenger.AddListener<string>("translation.language", gameObject, lang =>
            {
                SetTranslation(Tr._(CompleteKey));
            });
        if (IsRefreshOnKeyChange)
            UKMessenger.AddListener<string, string>("translation.changed", gameObject, (k, v) =>
            {
                // Only a change whose key equals the full Group.Key string triggers a new lookup;
                // the new value v itself is not used.
                if (k == CompleteKey)
                    SetTranslation(Tr._(CompleteKey));
            });
    }
    
    /// <summary>
    /// Receives the result of Tr._ for CompleteKey, both on setup and on every refresh.
    /// </summary>
    protected abstract void SetTranslation(string value);
}
