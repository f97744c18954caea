/*
 * Translates the Text or TextMeshProUGUI on the same GameObject in play mode only. Unless
 * TranslationKey is already filled in, the component's current text is taken as the key, and the
 * key is passed to the base Setup, which writes the translation and handles refreshes.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
///     Translate UI component (Unity Text or TextMeshPro)  
///     Translate only once! (or when global language changed)  
/// </summary>
[ExecuteInEditMode]
public class UITranslateText : UITranslateAbstract
{
    private Text t;
    private TextMeshProUGUI tmp;

    public string TranslationKey;
    
    private void Awake()
    {
        this.t = this.GetComponent<Text>();
        this.tmp = this.GetComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// In edit mode this does nothing, so the authored text stays untranslated in the editor
    /// despite ExecuteInEditMode.
    /// </summary>
    private IEnumerator Start()
    {
        if (Application.isPlaying)
        {
            // Waits one frame at a time until the component has non-empty text. If neither
            // component exists or the text stays empty, Setup is never reached.
            while (string.IsNullOrEmpty(this.TranslationKey))
            {
                this.TranslationKey = this.GetText();
                if (string.IsNullOrEmpty(this.TranslationKey))
                {
                    yield return null;
                }
            }

            this.Setup(this.TranslationKey);
        }
    }




    /// <summary>
    /// Text takes priority when both a Text and a TextMeshProUGUI are present.
    /// </summary>
    protected string GetText()
    {
        if (t != null)
            return t.text;
        if (tmp != null)
            return tmp.text;
        return null;
    }
    
    /// <summary>
    /// Writes to both components when both are present.
    /// </summary>
    protected void SetText(string text)
    {
        if (t != null)
            UnityUIHelper.SetText(t, text);
        if (tmp != null)
            UnityUIHelper.SetText(tmp, text);
    }

    protected override void SetTranslation(string value)
    {
        SetText(value);
    }
}
