/*
 * Lists the donation groups in a table. Each weight feature item becomes an Entry built from its
 * string and two float parameters. SetContent shows a localized name, the integer multiplier, an
 * icon and alternating row shading.
 */
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon.Data.Item;
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class UnityUIRespectClanDonationList : UnityUITable<UnityUIRespectClanDonationList.Entry>
{
    public struct Entry
    {
        public string Name;
        public float GroupBaseValue;
        public float AlreadyDonated;
    }
    
    /// <summary>
    /// Name comes from ParamString, the base value from ParamFloat, and the donated amount from
    /// ParamFloat2.
    /// </summary>
    public static Entry CreateFromItem(Item item)
    {
        return new Entry { Name = item.ParamString, GroupBaseValue = item.ParamFloat, AlreadyDonated = item.ParamFloat2 };
    }

    /// <summary>
    /// Group names missing from this map are shown as raw text.
    /// </summary>
    public Dictionary<string, string> NamesToLangMap = new Dictionary<string, string>
    {
        {"xp", "ITEM.NAME_XP"},
        {"clay", "ITEM.NAME_CLAY"},
        {"hemp", "ITEM.NAME_HEMP"},
        {"wood", "ITEM.NAME_WOOD"},
        {"leather", "ITEM.NAME_LEATHER"},
        {"obsidian", "ITEM.NAME_OBSIDIAN"},
        {"pelts", "ITEM.NAME_PELTS"},
        {"ingredients", "ITEM.GROUP_INGREDIENTS"},
        {"pigments", "ITEM.GROUP_PIGMENTS"},
        {"weapons", "ITEM.GROUP_WEAPONS"},
        {"armors", "ITEM.GROUP_ARMORS"},
        {"patterns", "ITEM.GROUP_PATTERNS"},
    };
    
    protected override void SetContent(int idx, Entry entry, GameObject contentEntry)
    {
        var component = contentEntry.GetComponent<UnityUIRespectClanDonationEntry>();
        var multiplierCurrent = ACRespectClanDonation.CalculateDonationPointsMultiplierFromGroup(entry.GroupBaseValue, entry.AlreadyDonated, 0f, 1f);

        component.Name.text = entry.Name;
        if (NamesToLangMap.ContainsKey(entry.Name))
        {
            component.Name.text = Tr._(NamesToLangMap[entry.Name]);
        }

        // The cast truncates toward zero, so 2.9 shows as "2".
        component.Value.text = string.Format("{0:0}", (int) multiplierCurrent);
        // The sprite is looked up by name, for example "item-wood" for the wood group.
        component.Icon.sprite = UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName(string.Format("item-{0}", entry.Name), null);
        
        foreach (var img in component.Backgrounds)
        {
            // Even rows are fully opaque and odd rows use alpha 0.667.
            img.color = idx % 2 == 0 ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0.667f); 
        }
    }

    protected override bool IsContentEntryEqual(Entry a, Entry b)
    {
        // Struct equality compares all three fields, so any change in a value counts as a
        // different entry.
        return a.Equals(b);
    }
}
