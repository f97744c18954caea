/*
 * Translates the text of a Text or TextMeshProUGUI through Tr.__ whenever other code changes it.
 * It uses no key: the displayed string itself is translated. It compares against the last source
 * and last translated strings so that it does not translate its own output again.
 */
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Translate UI component (Unity Text or TextMeshPro)  
/// 
/// Translate every update()! + has no key  
/// </summary>
public class UITranslateTextDynamic : MonoBehaviour
{
    private Text unityText;
    private TextMeshProUGUI tmpText;
    
    private string lastOriginalText;
    private string lastTranslatedText;
    
    private void Awake()
    {
        this.unityText = GetComponent<Text>();
        this.tmpText = GetComponent<TextMeshProUGUI>();
    }

    private string GetText()
    {
        if (unityText != null)
            return unityText.text;
        if (tmpText != null)
            return tmpText.text;
        return null;
    }
    
    private void SetText(string text)
    {
        if (unityText != null)
            UnityUIHelper.SetText(unityText, text);
        if (tmpText != null)
            UnityUIHelper.SetText(tmpText, text);
    }
    
    private void Update()
    {
        var curOrigin = this.GetText();
        
        // Example: other code sets "Hello", which is translated to T and displayed. On the next
        // frame the text equals lastTranslatedText, so nothing happens. If code later writes
        // "Hello" again, it equals lastOriginalText and is left untranslated on screen.
        if (curOrigin != this.lastOriginalText && curOrigin != this.lastTranslatedText)
        {
            this.lastOriginalText = curOrigin;
            this.lastTranslatedText = Tr.__(curOrigin);
            this.SetText(this.lastTranslatedText);
        }
    }
}
