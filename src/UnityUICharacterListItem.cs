/*
 * Holds one list entry's name label and its play and delete buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUICharacterListItem : MonoBehaviour {

	public Text CharacterName;
	public Button CharacterPlay;
	public Button CharacterDelete;
}
