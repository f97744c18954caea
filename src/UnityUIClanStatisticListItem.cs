/*
 * Holds the texts and background images that a statistics table row fills in.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIClanStatisticListItem : MonoBehaviour {
	public TMPro.TextMeshProUGUI Rank;
	public TMPro.TextMeshProUGUI Name;
	public TMPro.TextMeshProUGUI Score;
	public Image[] Backgrounds;
}
