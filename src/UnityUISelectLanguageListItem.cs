/*
 * Renders one language row from its Entry and switches the game language when selected. Refresh
 * shows the translated name, a flag sprite looked up by the language id, and either the LangActive
 * or the LangSelect text. The button is disabled for the active language, so it cannot be chosen
 * again.
 */
using System;
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUISelectLanguageListItem : MonoBehaviour
{
    [NonSerialized]
    public UnityUISelectLanguageList.Entry Entry;

    public Image ImageFlag;

    public TextMeshProUGUI TextName;

    public Button ButtonSelect;

    public TextMeshProUGUI TextSelect;

    public Image[] Backgrounds;

    public string LangActive;

    public string LangSelect;

    public void Select()
    {
        UKUnitySingletonManuallyCreated<Translation>.Instance.LoadLanguage(Entry.Id, false);
    }

    public void Refresh()
    {
        UnityUIHelper.SetText(TextName, Tr._(Entry.Name));
        ButtonSelect.interactable = !Entry.IsActive;
        UnityUIHelper.SetText(TextSelect, (!Entry.IsActive) ? Tr._(LangSelect) : Tr._(LangActive));
        UnityUIHelper.SetSprite(ImageFlag, UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName(Entry.Id, null));
    }
}
