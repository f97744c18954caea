/*
 * Builds the character selection list. Add instantiates the ListItem prefab under this transform,
 * fills its texts, wires the callbacks and hides CreateButton, and Clear removes every child and
 * shows CreateButton again.
 */
using TalGameCommon.Game.Helpers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UnityUICharacterListContainer : MonoBehaviour {

	public GameObject ListItem;
	public GameObject CreateButton;

	public void Add(string name, string actionPlayText, UnityAction actionPlay, UnityAction actionDelete) {
		GameObject instance = Instantiate(ListItem);
		UnityUICharacterListItem item = instance.GetComponent<UnityUICharacterListItem>();
		instance.transform.SetParent(transform);

		item.CharacterName.text = name;
		item.CharacterPlay.GetComponentInChildren<Text>().text = actionPlayText;
		item.CharacterPlay.onClick.AddListener(actionPlay);
		// A null delete callback hides the delete button, so that entry offers play only.
		if(actionDelete != null) {
			item.CharacterDelete.onClick.AddListener(actionDelete);
		} else {
			item.CharacterDelete.gameObject.SetActive(false);
		}

		CreateButton.SetActive(false);
	}

	public void Clear() {
		for (int i = transform.childCount - 1; i >= 0; i--) {
			Destroy(transform.GetChild(i).gameObject);
		}

		CreateButton.SetActive(true);
	}

}
