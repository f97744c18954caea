/// <summary>
/// Table of resource cost rows for the crafting panel. SetContent resolves each entry's icon name
/// to a sprite and writes the cost text. Rows whose component has ShowCount enabled show "count /
/// cost", for example Count 3 and Cost 5 give "3 / 5", and other rows show only the cost. The name
/// is translated, the number is tinted green or red by Enough, and the tooltip gets the entry's
/// title and description.
/// </summary>
public class UnityUICraftingCost : UnityUITable<UnityUICraftingCost.Entry>
{
    public struct Entry
    {
        public string Icon;
        public int Cost;
        public int Count;
        public string CostName;
        public bool Enough;
        public string TooltipTitle;
        public string TooltipDescription;
    }

    protected override void SetContent(int idx, Entry entry, UnityEngine.GameObject contentEntry)
    {
        UnityUIResourceCost resource = contentEntry.GetComponent<UnityUIResourceCost>();

        UnityUIHelper.SetSprite(resource.ImageResource, UnityUISprites.Instance.GetByName(entry.Icon));
        
        UnityUIHelper.SetText(resource.TextResource,
            resource.ShowCount ? string.Format("{0} / {1}", entry.Count, entry.Cost) : string.Format("{0}", entry.Cost));
        
        UnityUIHelper.SetText(resource.TextName, TalGameCommon.Utils.Tr._(entry.CostName));
        
        UnityUIHelper.SetColor(resource.TextResource, entry.Enough ? UnityEngine.Color.green : UnityEngine.Color.red, 0.1f);
        
        resource.Tooltip.Title = entry.TooltipTitle;
        resource.Tooltip.Description = entry.TooltipDescription;
    }

    protected override bool IsContentEntryEqual(Entry a, Entry b)
    {
        return a.Equals(b);
    }
}
