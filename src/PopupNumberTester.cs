/*
 * Spawns a red popup number with a random value from 0 to 10 every Timeout seconds; a non-positive
 * Timeout pauses spawning but keeps polling.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PopupNumberTester : MonoBehaviour {
	private PopupNumbers popupNumbers;
	public float Timeout;
	IEnumerator Start() {
		popupNumbers = GetComponent<PopupNumbers>();
		while (true) {
			if (Timeout > 0f) {
				Spawn();
			}
			yield return new WaitForSeconds(Timeout);
		}
	}
	void Spawn() {
		popupNumbers.AddPopupNumber(Color.red, Random.value * 10, transform, "", "", 0f);
	}
}
