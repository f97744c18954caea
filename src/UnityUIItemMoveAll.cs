/*
 * Bulk transfers between the container this object belongs to and the local player's inventory.
 * MoveAll walks the UnityUIItem children directly under this transform and asks the move service
 * to send each one to the body's inventory. PutAll moves every item the container manager lists
 * for the inventory into this container. Both do nothing while no local body exists.
 */
using UnityEngine;
using PrilaRia;
using TalGameCommon.Data;

public class UnityUIItemMoveAll : MonoBehaviour {

	private TalGameCommon.Data.Body GetLocalBody()
	{
		if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null) {
			return null;
		}
		if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody () == null) {
			return null;
		}
		return UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody ();
	}

	/// <summary>
	/// Moves all items to the inventory
	/// </summary>
	public void MoveAll() {
		var body = GetLocalBody ();
		
		if (body != null) {
			int containerId = UnityUIItemContainerHelper.FindItemContainerIdFromHere(gameObject);

			for (int i = 0; i < transform.childCount; ++i) {
				UnityUIItem ui = transform.GetChild(i).GetComponent<UnityUIItem>();
				// Only direct children are scanned, and entries with no item or with item id 0 are
				// skipped.
				if (ui != null && ui.Item != null && ui.Item.Id != 0) {
					UKUnitySingletonManuallyCreated<DataServiceMoveItem>.Instance.MoveItem(ui.Item.Id, containerId, body.InventoryContainerId);
				}
			}
		}
	}

	public void PutAll() {
		var body = GetLocalBody ();
		
		if (body != null) {
			int containerId = UnityUIItemContainerHelper.FindItemContainerIdFromHere(gameObject);
			
			UKUnitySingletonManuallyCreated<ItemContainerManager>.Instance.GetItemsOfContainer(body.InventoryContainerId).ForEach(item => {
				UKUnitySingletonManuallyCreated<DataServiceMoveItem>.Instance.MoveItem(item.Id, body.InventoryContainerId, containerId);
			});
		}
	}
}
