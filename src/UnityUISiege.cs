/*
 * Sets the filters of three item lists at start. Contributions keeps items whose definition type
 * is "siege", and the two feature lists keep items from the "feature-select-time" and
 * "feature-siege-tent" definitions. Items with no definition are excluded from all three.
 */
using UnityEngine;

public class UnityUISiege : MonoBehaviour
{
    public UnityUIItemList Contributions;

    public UnityUIItemList FeaturesTime;

    public UnityUIItemList FeaturesPlace;

    private void Start()
    {
        Contributions.WherePredicate = ((TalGameCommon.Data.Item.Item item, TalGameCommon.Data.Item.ItemDefinition def) => def != null && def.Type == "siege");
        FeaturesTime.WherePredicate = ((TalGameCommon.Data.Item.Item item, TalGameCommon.Data.Item.ItemDefinition def) => def != null && def.IniFileId == "feature-select-time");
        FeaturesPlace.WherePredicate = ((TalGameCommon.Data.Item.Item item, TalGameCommon.Data.Item.ItemDefinition def) => def != null && def.IniFileId == "feature-siege-tent");
    }
}
