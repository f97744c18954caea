/*
 * Shows a single modal popup with a translated title, body text and one button per option, then
 * centers it on screen. Open rebuilds the buttons under AreaButtons from ButtonTemplate and stores
 * a close callback. Close hides the popup, runs that callback once and plays the close sound.
 * Clicking an option runs its action and then Close, so the close callback also fires after any
 * option is chosen.
 */
using System;
using System.Collections.Generic;
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIPopupOptions : UKUnitySingletonManuallyCreated<UnityUIPopupOptions>
{
	public TextMeshProUGUI Textbox;

	public GameObject ButtonTemplate;

	public TextMeshProUGUI Title;

	public GameObject AreaButtons;

	public string SoundOpen;

	public string SoundClose;

	private UnityUIWindow window;

	private UnityUIProperties properties;

	private string id;

	/// <summary>
	/// Pending close callback from the last Open; Close clears it after running it, so it fires at
	/// most once per Open through Close.
	/// </summary>
	private Action closeCall;

	private void Start()
	{
		window = GetComponent<UnityUIWindow>();
		properties = GetComponent<UnityUIProperties>();
		gameObject.SetActive(false);
	}

	public string GetOpenId()
	{
		if (!gameObject.activeSelf)
		{
			return null;
		}
		return id;
	}

	public void Open(string id, string title, string text, IEnumerable<UKTuple<string, Action>> options, Action close)
	{
		// A callback still stored from an earlier Open runs before the popup is rebuilt for the
		// new caller, but it is not cleared here.
		if (closeCall != null)
		{
			closeCall();
		}
		// Removes the buttons left by the previous Open so they do not pile up; Destroy takes
		// effect at the end of the frame.
		foreach (Transform item in AreaButtons.transform)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		this.id = id;
		UnityUIHelper.SetText(Textbox, global::TalGameCommon.Utils.Tr._(text));
		UnityUIHelper.SetText(Title, global::TalGameCommon.Utils.Tr._(title));
		closeCall = close;
		gameObject.SetActive(true);
		foreach (UKTuple<string, Action> option in options)
		{
			GameObject obj = UnityEngine.Object.Instantiate(ButtonTemplate);
			obj.transform.SetParent(AreaButtons.transform);
			UnityUIHelper.ResetTransform(obj.transform);
			Button componentInChildren = obj.GetComponentInChildren<Button>();
			// The option's action is copied into a local so each button's listener keeps its own
			// action.
			Action call = option.b;
			componentInChildren.onClick.RemoveAllListeners();
			// Listeners are cleared first so a reused button never runs two actions; after the
			// action, Close also triggers the stored close callback.
			componentInChildren.onClick.AddListener(delegate
			{
				if (call != null)
				{
					call();
				}
				Close();
			});
			UnityUIHelper.SetText(obj.GetComponentInChildren<TextMeshProUGUI>(), global::TalGameCommon.Utils.Tr._(option.a));
		}
		if (window != null && properties != null)
		{
			// Example: on a 1920×1080 screen with Width 320 and Height 240, the position is (960 -
			// 160, -540 + 120) = (800, -420).
			window.SetPosition(new Vector2((float)Screen.width * 0.5f - (float)properties.Width * 0.5f, (float)(-Screen.height) * 0.5f + (float)properties.Height * 0.5f));
			window.SetSize(new Vector2(properties.Width, properties.Height));
		}
		UKMessenger.Broadcast("audio.play_sound", SoundOpen);
	}

	public void Close()
	{
		// Closing an already hidden popup does nothing, so the callback and the sound are not
		// repeated.
		if (gameObject.activeSelf)
		{
			gameObject.SetActive(false);
			if (closeCall != null)
			{
				closeCall();
				closeCall = null;
			}
			UKMessenger.Broadcast("audio.play_sound", SoundClose);
		}
	}
}
