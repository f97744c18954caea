/*
 * Accepts dropped item tiles. A SELF target asks the move-item service to move the item from its
 * source container to this one, passing the item under the drop or 0. A WORLD target sends a drop
 * command for the item to the game state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UnityUIDropArea : MonoBehaviour, IDropHandler {
	public string SoundDrop;

	public enum DropTargetType {
		SELF, WORLD
	}

	public DropTargetType DropTarget;
	
	public void OnDrop (PointerEventData data) {
		if (data.dragging) {
			UnityUIItem item = data.pointerDrag.GetComponent<UnityUIItem>();
			UnityUIItem item_drop_target = transform.GetComponent<UnityUIItem>();

			if(DropTarget == DropTargetType.SELF) {
				int item_id_from = UnityUIItemContainerHelper.FindItemContainerIdFromHere(data.pointerDrag);
				int item_id_to = UnityUIItemContainerHelper.FindItemContainerIdFromHere( this.gameObject );
				// A move is sent only when both container ids are positive. Otherwise nothing is
				// sent, although the drop sound still plays.
				if (item != null && item_id_from > 0 && item_id_to > 0) {
					int item_id = item.Item.Id;
					UKUnitySingletonManuallyCreated<DataServiceMoveItem>.Instance.MoveItem(item_id, item_id_from, item_id_to, item_drop_target != null ? item_drop_target.Item.Id : 0);
				}
			} else if (DropTarget == DropTargetType.WORLD) {
				int item_id_from = UnityUIItemContainerHelper.FindItemContainerIdFromHere(data.pointerDrag);
				if (item != null && item_id_from > 0) {
					int item_id = item.Item.Id;

					PrilaRia.InGameState.Instance.SendItemContextCommand(UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance, item_id, item_id_from, "drop", null);
				}
			}

			if (!string.IsNullOrEmpty(SoundDrop))
				UKMessenger.Broadcast("audio.play_sound", SoundDrop);
		}
	}
}
