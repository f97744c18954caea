/*
 * Builds the crafting menu's top-level groups from the items in this panel's own item container.
 * Refresh keeps the items whose definition type matches ItemTypeFilter and that have a non-empty
 * UiHint0, groups them by UiHint0, and makes one Entry per group holding all of that group's
 * definitions. SetContent fills a row and hands the Entry to the row, which builds the tier
 * sub-list. Select records the chosen definition id, rebuilds the entries so it reaches every row,
 * and then asks the parent UnityUICrafting to load that blueprint's recipe.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TalGameCommon.Data.Item;
using TalGameCommon.Utils;
using UnityEngine.UI;

public class UnityUICraftTopMenuList : UnityUITable<UnityUICraftTopMenuList.Entry>
{
    public struct Entry
    {
        public ItemDefinition ItemDefinition;
        public List<ItemDefinition> Subs;
        public string TopMenu;
        public int SelectedItemDefinitionId;
    }

    public string ItemTypeFilter = "blueprint";

    /// <summary>
    /// This value is copied into every Entry by Refresh, and the rows use it to mark the selected
    /// tier. It stays 0 until Select is called.
    /// </summary>
    private int selectedItemDefinitionId;

    public void Select(int itemDefinitionId)
    {
        selectedItemDefinitionId = itemDefinitionId;
        
        // The list is rebuilt before the crafting panel is told, so the tier toggles already show
        // the new selection.
        Refresh();
        
        GetComponentInParent<UnityUICrafting>().SelectRecipieOfItemDefinition(itemDefinitionId);
    }

    protected override void SetContent(int idx, Entry entry, UnityEngine.GameObject contentEntry)
    {
        UnityUICraftTopMenuListEntry it = contentEntry.GetComponent<UnityUICraftTopMenuListEntry>();

        it.Entry = entry;
        UnityUIHelper.SetText(it.Name, Tr._(entry.ItemDefinition.Name));
        UnityUIHelper.SetText(it.Description, Tr._(entry.ItemDefinition.Description));
        UnityUIHelper.SetSprite(it.Icon, UnityUISprites.Instance.GetByName(entry.ItemDefinition.Asset));
        
        it.SetSubList(entry);
    }

    protected override bool IsContentEntryEqual(Entry a, Entry b)
    {
        return a.Equals(b);
    }

    public void Refresh()
    {
        // The container id is found from this object's place in the hierarchy, so the menu lists
        // only the container it sits in.
        int itemContainterIdOfMyself = UnityUIItemContainerHelper.FindItemContainerIdFromHere(gameObject);

        IEnumerable<UKTuple<TalGameCommon.Data.Item.Item, ItemDefinition>> weaponAndArmorDefinitions = ItemContainerManager.Instance.EnumItemsWithDefinitionsOfContainer
                (itemContainterIdOfMyself).Where
                (it => it.b.Type == ItemTypeFilter && !string.IsNullOrEmpty(it.b.UiHint0));

        List<Entry> entries = new List<Entry>();

        // Example: three matching items whose UiHint0 values are "sword", "sword" and "robe" give
        // two entries, a "sword" entry with two subs and a "robe" entry with one.
        foreach (var group in weaponAndArmorDefinitions.GroupBy(it => it.b.UiHint0))
        {
            // The first item of each group supplies the name, description and icon shown for the
            // whole group.
            UKTuple<TalGameCommon.Data.Item.Item, ItemDefinition> first = group.First();

            Entry item = new Entry()
            {
                ItemDefinition = first.b,
                TopMenu = group.Key,
                SelectedItemDefinitionId = selectedItemDefinitionId,
                Subs = group.Select(it => it.b).ToList()
            };

            entries.Add(item);
        }

        List.set = entries;
    }
}
