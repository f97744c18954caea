/*
 * Shows the item's Param, read as a Unix timestamp, in Label in the RFC1123 "r" date format. It
 * refreshes at Start and on an OnItemRefresh message, and writes an empty text when the definition
 * lookup fails.
 */
using UnityEngine;
using PrilaRia;
using TMPro;

[RequireComponent(typeof(UnityUIItem))]
public class UnityUIItemParamTime : MonoBehaviour {

	public TextMeshProUGUI Label;
	private UnityUIItem uiItem;
	
	void Awake() {
		uiItem = GetComponent<UnityUIItem> ();
	}

	void Start() {
		Refresh();
	}

	void OnItemRefresh() {
		Refresh();
	}
	
	void Refresh() {
		if (Items.Instance == null || uiItem == null || uiItem.Item == null) {
			return;
		}
		var def = Items.Instance.GetDefinitionById (uiItem.Item.DefinitionId);
		string text = "";
		
		if (def != null) {
			var dt = TimeUtils.UnixTimeStampToDateTime(uiItem.Item.Param);
			text = string.Format("{0:r}", dt);
		}

		UnityUIHelper.SetText (Label, text);
	}
}
