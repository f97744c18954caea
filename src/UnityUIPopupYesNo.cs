/*
 * Asks a yes/no question in a popup with a translated title and text, and runs yesCall or the
 * optional noCall before closing. Open sets the button labels and listeners and centers the window
 * from UnityUIProperties; Close only hides it and plays the sound.
 */
using System;
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIPopupYesNo : UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>
{
	public TextMeshProUGUI Textbox;

	public Button ButtonYes;

	public Button ButtonNo;

	public TextMeshProUGUI Title;

	public string SoundOpen;

	public string SoundClose;

	private UnityUIWindow window;

	private UnityUIProperties properties;

	/// <summary>
	/// Id passed to Open; GetOpenId returns it only while the popup is shown, so callers can tell
	/// which question is open.
	/// </summary>
	private string id;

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

	public void Open(string id, string title, string text, string yes, string no, Action yesCall, Action noCall = null)
	{
		this.id = id;
		UnityUIHelper.SetText(Title, global::TalGameCommon.Utils.Tr._(title));
		UnityUIHelper.SetText(Textbox, global::TalGameCommon.Utils.Tr._(text));
		gameObject.SetActive(true);
		// The button labels are set as given, without the translation applied to the title and
		// text.
		ButtonYes.GetComponentInChildren<TextMeshProUGUI>().text = yes;
		ButtonNo.GetComponentInChildren<TextMeshProUGUI>().text = no;
		ButtonYes.onClick.RemoveAllListeners();
		ButtonYes.onClick.AddListener(delegate
		{
			if (yesCall != null)
			{
				yesCall();
			}
			Close();
		});
		ButtonNo.onClick.RemoveAllListeners();
		// Closing by any route other than the No button does not run noCall.
		ButtonNo.onClick.AddListener(delegate
		{
			if (noCall != null)
			{
				noCall();
			}
			Close();
		});
		if (window != null && properties != null)
		{
			window.SetPosition(new Vector2((float)Screen.width * 0.5f - (float)properties.Width * 0.5f, (float)(-Screen.height) * 0.5f + (float)properties.Height * 0.5f));
			window.SetSize(new Vector2(properties.Width, properties.Height));
		}
		UKMessenger.Broadcast("audio.play_sound", SoundOpen);
	}

	public void Close()
	{
		if (gameObject.activeSelf)
		{
			gameObject.SetActive(false);
			UKMessenger.Broadcast("audio.play_sound", SoundClose);
		}
	}
}
