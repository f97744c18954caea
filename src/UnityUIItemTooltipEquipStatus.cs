/*
 * Holds the name, tendency and value texts of one stat row filled by UnityUIItemTooltipEquip.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UnityUIItemTooltipEquipStatus : MonoBehaviour {
	public TextMeshProUGUI Name;
	public TextMeshProUGUI Tendency;
	public TextMeshProUGUI Value;
}
