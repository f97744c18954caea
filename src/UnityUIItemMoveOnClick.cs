/*
 * A double click on an item's UI moves it between inventory and equipment. A second left press
 * within DoubleClickTime of the previous one reads the parent UnityUIItem's id. The move service
 * then sends the item to equipment if it sits in the local body's inventory, or to the inventory
 * otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TalGameCommon.Data.Item;
using PrilaRia;
using TalGameCommon.Data;

public class UnityUIItemMoveOnClick : MonoBehaviour, IPointerDownHandler {
	public float DoubleClickTime = 0.5f;
	private float time;

	void Start() {
		// Starting far in the past means a single press right after Start does not count as a
		// double click.
		time = float.NegativeInfinity;
	}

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
	
	public void OnPointerDown(PointerEventData eventData) {
		if (eventData.button == PointerEventData.InputButton.Left) {
			// Example: with DoubleClickTime 0.5, presses at 3.0 s and 3.4 s move the item, and
			// since time is updated on every left press, a third press at 3.8 s moves it again.
			if (Time.time <= time + DoubleClickTime) {
				// double click detected on item
				int itemId = GetComponentInParent<UnityUIItem>().Item.Id;
				var body = GetLocalBody();
				
				if (body != null) {
					int currentContainerId = UnityUIItemContainerHelper.FindItemContainerIdFromHere(this.gameObject);
					
					if (currentContainerId == body.InventoryContainerId) {
						UKUnitySingletonManuallyCreated<DataServiceMoveItem>.Instance.MoveItem(itemId, currentContainerId, body.EquipmentContainerId);
					} else {
						UKUnitySingletonManuallyCreated<DataServiceMoveItem>.Instance.MoveItem(itemId, currentContainerId, body.InventoryContainerId);
					}
				}
			}
			
			time = Time.time;
		}
	}
}
