/*
 * Exposes the image that a profile table row draws into.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUICustomizeCharacterProfileListItem : MonoBehaviour {
	public Image ProfileImage;
}
