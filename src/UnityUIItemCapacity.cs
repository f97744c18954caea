/*
 * On the OnRefreshItemList message, shows the linked list's capacity as a localized "Capacity:
 * used / max" text. The text turns ColorFull when the list is full.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TalGameCommon.Utils;

public class UnityUIItemCapacity : MonoBehaviour {	
    public UnityUIItemList itemList;
	public TextMeshProUGUI TextCapacity;
    public Color ColorNormal = new Color(0.25f, 0.25f, 0.25f, 1.0f);
    public Color ColorFull = Color.red;

	public void OnRefreshItemList() {
		if (TextCapacity != null && itemList != null) {
            // A max capacity of zero or below clears the text instead of showing a ratio.
            if (itemList.MaxCapacity <= 0.0f) { // Dirty implementation of no capacity
                UnityUIHelper.SetText(TextCapacity, "");
            }
            else {
                UnityUIHelper.SetTextFormat(TextCapacity, "{0}: {1} / {2}", "INGAME_UI.CAPACITY".Tr(), itemList.Capacity, itemList.MaxCapacity);
			    // Example: 9 / 10 stays ColorNormal, while 10 / 10 or more turns ColorFull.
			    UnityUIHelper.SetColor(TextCapacity, itemList.Capacity < itemList.MaxCapacity ? ColorNormal : ColorFull, 0.1f);
            }
		}
	}
}
