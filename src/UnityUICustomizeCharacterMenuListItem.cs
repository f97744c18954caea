/*
 * Holds a menu row's text and toggle, and joins the toggle to the nearest parent ToggleGroup if
 * one exists.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UnityUICustomizeCharacterMenuListItem : MonoBehaviour {
	public TextMeshProUGUI MenuText;
	public Toggle MenuToggle;

	private void Start() {
		var group = GetComponentInParent<ToggleGroup>();
		if (group) {
			MenuToggle.group = group;
		}
	}

}
