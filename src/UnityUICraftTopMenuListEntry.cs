/*
 * Fills one top-menu row and builds its list of tier toggles. SetSubList turns each definition in
 * the group into a sub-entry whose tier comes from UiHint1, sorts them by tier, and pads the end
 * with disabled placeholders up to FillUpUntilPlus. The padded list then goes to SubMenuList.
 * SetSubList reads this row's Entry field, so it depends on SetContent assigning Entry first.
 */
using System.Collections.Generic;
using System.Linq;
using TalGameCommon.Data.Item;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUICraftTopMenuListEntry : MonoBehaviour
{
    public UnityUICraftTopMenuList.Entry Entry;
    public List<UnityUICraftSubMenuList.Entry> Childs;

    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;
    public Image Icon;

    /// <summary>
    /// This is the highest tier shown. Missing tiers above the last real one are added as disabled
    /// rows.
    /// </summary>
    public int FillUpUntilPlus = 8;

    public UnityUICraftSubMenuList SubMenuList;

    public void SetSubList(UnityUICraftTopMenuList.Entry entry)
    {
        List<UnityUICraftSubMenuList.Entry> orderedEntries = entry.Subs.Select(it => new UnityUICraftSubMenuList.Entry()
                                                                  {
                                                                      Plus = TryToGetTierPlus(it.UiHint1),
                                                                      TopMenu = Entry,
                                                                      ItemDefinition = it,
                                                                      IsDisabled = false,
                                                                      IsSelected = entry.SelectedItemDefinitionId == it.Id
                                                                  }).OrderBy(it => it.Plus)
                                                              .ToList();

        // An empty group gets no rows and no padding.
        if (orderedEntries.Count > 0)
        {
            // Example: real tiers +0 and +2 with FillUpUntilPlus 8 append six disabled rows, +3
            // through +8. Nothing is appended if the last tier is already 8 or higher. Gaps
            // between real tiers are not filled.
            while (orderedEntries[orderedEntries.Count-1].Plus < FillUpUntilPlus)
            {
                UnityUICraftSubMenuList.Entry item = orderedEntries[orderedEntries.Count-1];
                
                orderedEntries.Add(new UnityUICraftSubMenuList.Entry()
                {
                    IsDisabled = true,
                    ItemDefinition = null,
                    Plus = item.Plus + 1,
                    TopMenu = item.TopMenu,
                    IsSelected = false
                });
            }
        }

        SubMenuList.List.set = orderedEntries;
    }

    /// <summary>
    /// Tier text is one-based, so "3" becomes +2. A null, empty or non-numeric hint is caught and
    /// treated as +0.
    /// </summary>
    private static int TryToGetTierPlus(string tier)
    {
        try {
            return int.Parse(tier)-1;
        } catch {
            return 0;
        }
    }
}
