/*
 * Edits the account's reserved character and clan names in a popup with a fixed set of input
 * fields. Open activates the popup, wires Submit and Cancel, and requests the current names from
 * AccountRestApi; the fields are filled only when that request completes. Fields past the
 * account's allowed count are disabled, with a buy overlay when the game is not owned. GetData
 * gathers the non-empty text of the enabled fields for the submit callback, and OpenDefault uses
 * this popup to send the names back to the server.
 */
using System;
using System.Collections.Generic;
using global::TalGameCommon.Utils;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIPopupReservedNames : UKUnitySingletonManuallyCreated<UnityUIPopupReservedNames>
{
	/// <summary>
	/// Names gathered from the inputs at submit time; this type is separate from the API's
	/// ReservedNames that Open receives.
	/// </summary>
	public struct ReservedNames
	{
		public string[] ClanNames;

		public string[] CharNames;
	}

	public List<InputField> InputsChar;

	public List<InputField> InputsClan;

	public Button ButtonSubmit;

	public Button ButtonCancel;

	public string SoundOpen;

	public string SoundClose;

	private UnityUIWindow window;

	private UnityUIProperties properties;

	private string id;

	private RectTransform caret;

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

	public void OpenDefault()
	{
		Close();
		// The submit callback ignores its argument and rebuilds the name lists from every input's
		// text, keeping only non-empty entries; a failed request shows a translated error popup.
		Open("reserved-names", delegate(ReservedNames data)
        {
			AccountRestApi.Instance.SetReservedNames(NewSession.Instance.SessionId, Enumerable.Where((from it in InputsChar
			select it.text), (string it) =>
			!string.IsNullOrEmpty(it)).ToArray(), Enumerable.Where((from it in InputsClan
			select it.text), (string it) =>
			!string.IsNullOrEmpty(it)).ToArray()).Fail(delegate
			{
				UKMessenger.Broadcast("popup.show", global::TalGameCommon.Utils.Tr._("MENU.FAILED_TO_SET_RESERVED_NAMES"));
			});
		}, delegate
        {
		});
	}

	public void Open(string id, Action<ReservedNames> submitCall, Action cancelCall)
	{
		this.id = id;
		gameObject.SetActive(true);
		ButtonSubmit.onClick.RemoveAllListeners();
		ButtonSubmit.onClick.AddListener(delegate
		{
			if (submitCall != null)
			{
				submitCall(GetData());
			}
			Close();
		});
		ButtonCancel.onClick.RemoveAllListeners();
		ButtonCancel.onClick.AddListener(delegate
		{
			if (cancelCall != null)
			{
				cancelCall();
			}
			Close();
		});
		if (window != null && properties != null)
		{
			window.SetPosition(new Vector2((float)Screen.width * 0.5f - (float)properties.Width * 0.5f, (float)(-Screen.height) * 0.5f + (float)properties.Height * 0.5f));
			window.SetSize(new Vector2(properties.Width, properties.Height));
		}
		// The request is asynchronous, so the fields keep their old text and state until Done
		// runs.
		AccountRestApi.Instance.GetReservedNames(NewSession.Instance.SessionId).Done(delegate(TalGame.Common.Api.ApiAccount.ReservedNames data)
		{
			for (int j = 0; j < InputsChar.Count; j++)
			{
				// Example: with 4 char inputs, CharNames ["A"] and CharMax 2, input 0 gets "A",
				// input 1 gets "" and both stay editable, while inputs 2 and 3 get "" and are
				// disabled.
				SetInput(InputsChar[j], (j < data.CharNames.Length) ? data.CharNames[j] : "", j < data.CharMax);
			}
			for (int k = 0; k < InputsClan.Count; k++)
			{
				SetInput(InputsClan[k], (k < data.ClanNames.Length) ? data.ClanNames[k] : "", k < data.ClanMax);
			}
		}).Fail(delegate
		{
			UKMessenger.Broadcast("popup.show", global::TalGameCommon.Utils.Tr._("MENU.FAILED_TO_GET_RESERVED_NAMES"));
		});
		UKMessenger.Broadcast("audio.play_sound", SoundOpen);
	}

	/// <summary>
	/// Sets the text and whether the field can be edited; the child "BuyOverlay" appears only on a
	/// disabled field when the player does not own the game.
	/// </summary>
	private void SetInput(InputField input, string name, bool isUsable)
	{
		input.text = name;
		input.interactable = isUsable;
		bool flag = !NewSession.Instance.OwnsGame;
		input.transform.Find("BuyOverlay").gameObject.SetActive(flag && !isUsable);
	}

	/// <summary>
	/// Disabled fields and empty strings are dropped; a null input list gives an empty array.
	/// </summary>
	private ReservedNames GetData()
	{
		return new ReservedNames
		{
			CharNames = ((InputsChar != null) ? InputsChar.Where((InputField it) => it.interactable).Select((InputField it) => it.text).Where((string it) => !string.IsNullOrEmpty(it)).ToArray() : new string[0]),
			ClanNames = ((InputsClan != null) ? InputsClan.Where((InputField it) => it.interactable).Select((InputField it) => it.text).Where((string it) => !string.IsNullOrEmpty(it)).ToArray() : new string[0])
		};
	}

	public void Close()
	{
		// Close does not run the cancel callback; only the Cancel button does.
		if (gameObject.activeSelf)
		{
			gameObject.SetActive(false);
			UKMessenger.Broadcast("audio.play_sound", SoundClose);
		}
	}
}
