/*
 * Holds the inspector references for one row of the donation group list, which
 * UnityUIRespectClanDonationList fills in.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIRespectClanDonationEntry : MonoBehaviour
{
	public Image Icon;
	public UnityUITooltipStatic Tooltip;
	public TextMeshProUGUI Name;
	public TextMeshProUGUI Value;
    public Image[] Backgrounds;
}
