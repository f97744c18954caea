/*
 * Holds references to the widgets of one product row so UnityUIProductListContainer can fill them
 * in after creating the row.
 */
using UnityEngine;

public class UnityUIProductListItem : MonoBehaviour
{
	public UnityEngine.UI.Image Sprite;

	public TMPro.TextMeshProUGUI Name;

	public TMPro.TextMeshProUGUI Description;

	public TMPro.TextMeshProUGUI Status;

	public TMPro.TextMeshProUGUI Amount;

	public UnityEngine.UI.Button Action;

	public TMPro.TextMeshProUGUI ActionText;

	public UnityEngine.UI.Button Trade;
}
