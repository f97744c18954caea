/*
 * Toggles a group of objects and swaps an image between SpriteOn and SpriteOff to match. The state
 * can be kept in the config manager under ConfigName. Start loads the stored state, with IsVisible
 * as the default, and applies it only when the config manager exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UnityUIToggleSprite : MonoBehaviour
{
	public GameObject[] ToggleGameObjects;
	public Image Sprite;
	public string SpriteOn;
	public string SpriteOff;
	public bool IsVisible = true;
	public string ConfigName = "";

	// Use this for initialization
	void Start ()
	{
		if (UKUnitySingletonManuallyCreated<UnityUIConfigManager>.Instance != null) {
			if (!string.IsNullOrEmpty (ConfigName)) {
				IsVisible = UKUnitySingletonManuallyCreated<UnityUIConfigManager>.Instance.GetCustomBool (ConfigName, IsVisible);
			}
			SetVisibility (IsVisible);
		}
	}

	public void SetVisibility (bool visible)
	{
		IsVisible = visible;
		// The sprite is looked up by name through the sprite singleton every time the state
		// changes.
		Sprite.sprite = UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName(IsVisible ? SpriteOn : SpriteOff);

		foreach (var g in ToggleGameObjects) {
			g.SetActive (visible);
		}

		// The state is written on every change, including the one from Start, which stores back
		// the value it just read.
		if(!string.IsNullOrEmpty (ConfigName) && UKUnitySingletonManuallyCreated<UnityUIConfigManager>.Instance != null){
			UKUnitySingletonManuallyCreated<UnityUIConfigManager>.Instance.SetCustomBool (ConfigName, IsVisible);
		}
	}

	public void Show ()
	{
		SetVisibility (true);
	}

	public void Hide ()
	{
		SetVisibility (false);
	}

	public void Toggle ()
	{
		SetVisibility (!IsVisible);
	}
}
