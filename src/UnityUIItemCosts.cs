/// <summary>
/// This component implements the resource costs you'd see in Victoria/PillarsOfEternity/widgets etc.
/// Costs are based on crafting recipes. We try to suggest the player what to gather for crafting something.
/// </summary>
using UnityEngine;
using System.Collections.Generic;
using TalGameCommon.Data.Item;

[RequireComponent(typeof(UnityUIItem))]
public class UnityUIItemCosts : MonoBehaviour
{
	UnityUIItem uiItem;

	bool isDirty;

	public bool showResourceName = true;


	void Awake() {
		uiItem = GetComponent<UnityUIItem>();
		// Listening starts in Awake so changes while inactive still arrive, but they are ignored
		// until active.
		UKMessenger.AddListener<int>("itemContainer.changed", gameObject, OnAnyContainerChanged);
	}

	void OnAnyContainerChanged(int containerId) {
		// Only have to check for changed item containers if the gameObject is active
		if (gameObject != null && gameObject.activeInHierarchy && uiItem != null && uiItem.ContainingItemList != null && uiItem.ContainingItemList.ItemContainerId == containerId) {
			isDirty = true;
		}
	}

	// Use this for initialization
	void Start () {
		isDirty = true;
	}

	void OnItemRefresh() {
		isDirty = true;
	}

	// Go on in LateUpdate, because UnityUIItemCosts must have the most recent version of the item container
	void LateUpdate() {
		if (isDirty) {
			isDirty = false;
			Refresh();
		}
	}

	void Refresh()
	{
		if (Items.Instance == null || uiItem == null || uiItem.Item == null) {
			return;
		}

		ItemDefinition def = Items.Instance.GetDefinitionById(uiItem.Item.DefinitionId);
		if (def != null)
		{
			var craftingCosts = GetComponent<UnityUICraftingCost>();
			var list = new List<UnityUICraftingCost.Entry>();
			foreach (var costKV in def.Costs) {
				ItemDefinition costDef = GlobalBalancing.Instance.ItemDefinitions.FindByReadableId(costKV.Key);
				// Defaults to enough when the count cannot be checked, so unknown state never
				// shows as missing.
				bool enough = true;
				if (costDef != null && ItemContainerManager.Instance != null && uiItem.ContainingItemList != null) {
					int itemContainerId = uiItem.ContainingItemList.ItemContainerId;
					enough = ItemContainerManager.Instance.GetItemCountOfContainerByDefinitionId(itemContainerId, costDef.Id.ToString()) >= costKV.Value;
				}
				// If we don't know the cost this doesn't make any sense for the client
				if (costDef != null && costKV.Value > 0) {
					list.Add(new UnityUICraftingCost.Entry() { Icon = costDef.Asset, Cost = costKV.Value, CostName = showResourceName ? costDef.Name : "", Enough = enough, TooltipTitle = costDef.Name, TooltipDescription = costDef.Description});
				}
			}
			if (craftingCosts != null && craftingCosts.List != null) {
				craftingCosts.List.set = list;
			}
		}
	}
}
