/*
 * References a customization tile's text, image, button and selection mark, plus its three
 * optional overlays.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUICustomizeCharacterSelectionListItem : MonoBehaviour {

	public TextMeshProUGUI EntityText;
	public Image EntityImage;
	public Button EntityButton;
	public GameObject EntitySelection;
	public GameObject BuyOverlay;
	public GameObject MailOverlay;
	public GameObject MailOverlayProcessing;
}
