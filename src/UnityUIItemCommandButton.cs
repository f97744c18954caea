/*
 * Stores the item id from the OnSetItem message. On OnExecute, sends Command for that id to the
 * server, using the container id of the sibling UnityUIItem's list.
 */
using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Data.Item;
using PrilaRia;
using TMPro;

[RequireComponent(typeof(UnityUIItem))]
public class UnityUIItemCommandButton : MonoBehaviour {
	UnityUIItem uiItem;
	public int ItemId;
	public string Command;

	void Awake() {
		uiItem = GetComponent<UnityUIItem>();
	}

    public void OnSetItem(Item item) {
        this.ItemId = item.Id;
    }

    public void OnExecute() {
    	// ContainingItemList is read at execute time, so it must be set by then.
    	PrilaRia.InGameState.Instance.SendItemContextCommand(Game.Instance, ItemId, uiItem.ContainingItemList.ItemContainerId, Command);
    }
}
