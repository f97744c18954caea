/*
 * Switches a RectTransform's sizeDelta between its size at Start and a configured Size. A zero
 * component in Size keeps the starting value for that axis.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UnityUIToggleSize: MonoBehaviour
{
	public RectTransform rect;
	public Vector2 Size = new Vector2(0,0);
	Vector2 defaultSize;

	// Use this for initialization
	void Start ()
	{
		if (rect != null) {
			defaultSize = rect.sizeDelta;

			Size = new Vector2(
				(Size.x != 0) ? Size.x : defaultSize.x,
				(Size.y != 0) ? Size.y : defaultSize.y
			);
		}
	}

	public void Toggle ()
	{
		if (rect != null) {
			// Any current size other than Size switches to Size, so a size changed elsewhere first
			// jumps to Size instead of to the default.
			rect.sizeDelta = (
				rect.sizeDelta.x != Size.x ||
				rect.sizeDelta.y != Size.y
			) ? Size : defaultSize;
		}
	}
}
