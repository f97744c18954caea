/*
 * Carries the item and its definition from UnityUIItemTooltip to the content components of a
 * cloned tooltip.
 */
using UnityEngine;
using TalGameCommon.Data.Item;

public class UnityUIItemTooltipItem : MonoBehaviour {
	public Item ItemData;
	public ItemDefinition ItemDef;
}
