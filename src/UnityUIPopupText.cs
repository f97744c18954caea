/*
 * Asks for a line of text in a popup with a translated title and message, then passes the typed
 * value to a submit callback or runs a cancel callback. Each time the popup is enabled, OnEnable
 * sets a flag that makes the next Update give keyboard focus to the input field. Open fills the
 * field with initialText, and both buttons clear it before closing.
 */
using System;
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UnityUIPopupText : UKUnitySingletonManuallyCreated<UnityUIPopupText>
{
	public TextMeshProUGUI Textbox;

	public Button ButtonSubmit;

	public Button ButtonCancel;

	public InputField InputValue;

	public TextMeshProUGUI Title;

	public string SoundOpen;

	public string SoundClose;

	private UnityUIWindow window;

	private UnityUIProperties properties;

	private EventSystem system;

	private string id;

	/// <summary>
	/// Set by OnEnable and cleared by Update once focus has been given, so focus is applied only
	/// once per activation.
	/// </summary>
	private bool setFocus;

	private RectTransform caret;

	private void Update()
	{
		if (setFocus && !InputValue.isFocused)
		{
			system.SetSelectedGameObject(InputValue.gameObject);
			// A synthetic pointer click on the field, after selecting it in the event system, is
			// what activates it for typing.
			InputValue.OnPointerClick(new PointerEventData(system));
			setFocus = false;
			// The caret object is looked up by name only while no caret is cached, then moved to
			// (0, -6).
			if (caret == null && gameObject.FindChildByNameDeep("InputField Input Caret") != null)
			{
				caret = gameObject.FindChildByNameDeep("InputField Input Caret").GetComponent<RectTransform>();
				if (caret != null)
				{
					caret.anchoredPosition = new Vector2(0f, -6f);
				}
			}
		}
	}

	private void OnEnable()
	{
		// OnEnable runs on every activation, so each Open that shows the popup asks for focus
		// again; with no current EventSystem nothing is set.
		system = EventSystem.current;
		if (system != null && !InputValue.isFocused)
		{
			setFocus = true;
		}
	}

	private void Start()
	{
		window = GetComponent<UnityUIWindow>();
		properties = GetComponent<UnityUIProperties>();
		// The field is cleared before the popup starts hidden.
		InputValue.text = "";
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

	public void Open(string id, string title, string text, Action<string> submitCall, Action cancelCall = null, string initialText = "")
	{
		this.id = id;
		UnityUIHelper.SetText(Title, global::TalGameCommon.Utils.Tr._(title));
		UnityUIHelper.SetText(Textbox, global::TalGameCommon.Utils.Tr._(text));
		gameObject.SetActive(true);
		ButtonSubmit.onClick.RemoveAllListeners();
		ButtonSubmit.onClick.AddListener(delegate
		{
			if (submitCall != null)
			{
				submitCall(InputValue.text);
			}
			InputValue.text = "";
			Close();
		});
		ButtonCancel.onClick.RemoveAllListeners();
		ButtonCancel.onClick.AddListener(delegate
		{
			if (cancelCall != null)
			{
				cancelCall();
			}
			InputValue.text = "";
			Close();
		});
		if (window != null && properties != null)
		{
			window.SetPosition(new Vector2((float)Screen.width * 0.5f - (float)properties.Width * 0.5f, (float)(-Screen.height) * 0.5f + (float)properties.Height * 0.5f));
			window.SetSize(new Vector2(properties.Width, properties.Height));
		}
		UKMessenger.Broadcast("audio.play_sound", SoundOpen);
		if (InputValue != null)
		{
			// The initial text is written after activation and the sound, so it replaces whatever
			// the field held.
			InputValue.text = initialText;
		}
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
