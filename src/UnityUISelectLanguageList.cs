/*
 * Fills a table with one row per language the Translation singleton offers and flags the current
 * one. The table is rebuilt whenever a "translation.language" message arrives. Each row is handed
 * to a UnityUISelectLanguageListItem to render, and rows alternate between opaque and partly
 * transparent backgrounds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnityUISelectLanguageList : UnityUITable<UnityUISelectLanguageList.Entry>
{
    public struct Entry
    {
        public string Id;

        public string Name;

        public bool IsActive;
    }

    private void Start()
    {
        // The language argument is ignored because Refresh reads the current language from the
        // singleton.
        UKMessenger.AddListener("translation.language", gameObject, delegate (string lang)
        {
            Refresh();
        });
        Refresh();
    }

    private void Refresh()
    {
        List<Entry> list = new List<Entry>();
        // Without a Translation instance the table is set to an empty list.
        if (UKUnitySingletonManuallyCreated<Translation>.Instance != null)
        {
            foreach (string availableLanguage in UKUnitySingletonManuallyCreated<Translation>.Instance.AvailableLanguages)
            {
                list.Add(new Entry
                {
                    Id = availableLanguage,
                    Name = availableLanguage,
                    IsActive = (UKUnitySingletonManuallyCreated<Translation>.Instance.CurrentLanguage == availableLanguage)
                });
            }
        }

        List.set = list;
    }

    protected override void SetContent(int idx, Entry entry, GameObject contentEntry)
    {
        UnityUISelectLanguageListItem componentInChildren = contentEntry.GetComponentInChildren<UnityUISelectLanguageListItem>();
        componentInChildren.Entry = entry;
        componentInChildren.Refresh();
        Image[] backgrounds = componentInChildren.Backgrounds;
        foreach (Image image in backgrounds)
        {
            // Even indices get full alpha and odd ones 0.667, so rows 0, 1 and 2 come out opaque,
            // faded, opaque.
            image.color = ((idx % 2 == 0) ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 1f, 1f, 0.667f));
        }
    }

    protected override bool IsContentEntryEqual(Entry a, Entry b)
    {
        return a.Equals(b);
    }
}
