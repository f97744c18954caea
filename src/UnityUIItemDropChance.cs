/*
 * Shows, each frame, a percentage from ASItems.DeequipProbability for the local body, using the
 * first listed item's tier and the daily KO counter plus one.
 */
using UnityEngine;
using TMPro;
using TalGameCommon.Data;
using TalGameCommon.Data.Item;

public class UnityUIItemDropChance : MonoBehaviour {

	public UnityUIItemList ItemList;
	public TextMeshProUGUI TextProbability;
	public string Format = "{0:0.}%";

	void Update() {
		int tier = 0;
		int koCounter = 0;

		Balancing balancing = GlobalBalancing.Instance.StaticBalancingContainer.Balancing;

		if (ItemList == null) {
			return;
		}
		if (balancing == null) {
			return;
		}

		if (LocalControlledManager.Instance == null) {
			return;
		}
		Body body = LocalControlledManager.Instance.GetMainControlledLastReceivedBody();
		if (body == null || body.Private == null) {
			return;
		}
		koCounter = body.Private.DailyKoConter;

		// Only the first item's definition is read; an empty list leaves tier at 0.
		foreach (var it in ItemList.EnumItemsWithDefinitions()) {
			tier = it.b.Tier;
			break;
		}

		float probability = ASItems.DeequipProbability(balancing, tier, koCounter + 1);

		// The probability is scaled to percent before formatting, so 0.25 with the default format
		// shows as 25%.
		UnityUIHelper.SetTextFormat(TextProbability, Format, probability * 100);
	}
}
