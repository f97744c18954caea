/*
 * Backs the "+N" tier toggles listed under one crafting group. Each Entry holds one tier's item
 * definition, tier number and selected or disabled flags. SetContent copies these onto a row and
 * puts the row's toggle in the parent ToggleGroup, so selecting one tier turns the others off.
 */
using TalGameCommon.Data.Item;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UnityUICraftSubMenuList : UnityUITable<UnityUICraftSubMenuList.Entry>
{
    public struct Entry
    {
        public UnityUICraftTopMenuList.Entry TopMenu;
        public ItemDefinition ItemDefinition;
        public int Plus;
        public bool IsSelected;
        public bool IsDisabled;
    }
    
    protected override void SetContent(int idx, Entry entry, GameObject contentEntry)
    {
        UnityUICraftSubMenuListEntry it = contentEntry.GetComponent<UnityUICraftSubMenuListEntry>();

        it.Entry = entry;
        it.Toggle.interactable = !entry.IsDisabled;
        it.Toggle.isOn = entry.IsSelected;
        // The group is looked up from the row's parents on every fill, so a row reused under
        // another list joins that list's group.
        it.Toggle.group = contentEntry.GetComponentInParent<ToggleGroup>();
        UnityUIHelper.SetTextFormat(it.Text, "+{0}", entry.Plus);
    }

    protected override bool IsContentEntryEqual(Entry a, Entry b)
    {
        // This is the struct's default field-by-field Equals, so TopMenu and ItemDefinition are
        // part of the comparison.
        return a.Equals(b);
    }
}
