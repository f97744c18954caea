/*
 * Fills Description with the translated description of the definition handed over by
 * UnityUIItemTooltipItem, and deactivates its own game object when that description is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Data.Item;
using TalGameCommon.Utils;
using TMPro;

public class UnityUIItemTooltipDescription : MonoBehaviour {

	public TextMeshProUGUI Description;
	ItemDefinition ItemDef;

	void Start() {
		OnRestart ();
	}

	void OnRestart() {
		ItemDef = GetComponent<UnityUIItemTooltipItem>().ItemDef;
		
		if (string.IsNullOrEmpty(ItemDef.Description)) {
			gameObject.SetActive(false);
			return;
		}

		UnityUIHelper.SetText(Description, Tr._(ItemDef.Description));
	}
}
