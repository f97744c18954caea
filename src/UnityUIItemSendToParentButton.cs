/*
 * Stores the id of the item it was given and, on OnExecute, sends OnItemClick with that id up the
 * hierarchy.
 */
using UnityEngine;

[RequireComponent(typeof(UnityUIItem))]
public class UnityUIItemSendToParentButton : MonoBehaviour {

	public int ItemId;

	public void OnSetItem(TalGameCommon.Data.Item.Item item)
	{
		ItemId = item.Id;
	}

	public void OnExecute()
	{
		gameObject.SendMessageUpwards ("OnItemClick", ItemId);
	}
}
