/*
 * Singleton text-input dialog. Open stores an id, sets the translated title and text, shows the
 * window at its default centered size, and binds submit and cancel to the given callbacks; either
 * button clears the input and closes the dialog. While the dialog is enabled, Enter or keypad
 * Enter clicks submit, and after each enable the input field gets focus once on the next Update.
 * GetOpenId reports the id only while the window is shown.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

using TalGameCommon.Utils;

public class UnityUIPopupInput : UKUnitySingletonManuallyCreated<UnityUIPopupInput>
{
	public TextMeshProUGUI Textbox;
	
	public Button ButtonSubmit;
	public Button ButtonCancel;
	
	public InputField InputValue;
	
	public TextMeshProUGUI Title;
	
	public string SoundOpen;
	public string SoundClose;
	
	void Update()
	{
		// Either Enter key runs the same listener as clicking submit, including the callback and
		// the close.
		if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
		{
			ButtonSubmit.OnPointerClick(new PointerEventData(system));
		}

		// Focus is given only once per enable; setFocus is raised in OnEnable and cleared here.
		if (setFocus && !InputValue.isFocused)
		{
			system.SetSelectedGameObject(this.InputValue.gameObject);
			InputValue.OnPointerClick(new PointerEventData(system));
			setFocus = false;

			// The caret is looked up by name only while no reference is cached and is moved down 6
			// units; later enables reuse the cached reference and do not move it again.
			if (caret == null && gameObject.FindChildByNameDeep("InputField Input Caret") != null)
			{
				caret = gameObject.FindChildByNameDeep("InputField Input Caret").GetComponent<RectTransform>();
				if (caret != null)
				{
					caret.anchoredPosition = new Vector2(0.0f, -6.0f);
				}
			}
		}
	}

	private void OnEnable()
	{
		// If there is no current EventSystem, setFocus stays false and the field is not focused.
		this.system = EventSystem.current;
		if (this.system != null && !this.InputValue.isFocused)
		{
			this.setFocus = true;
		}
	}

	private UnityUIWindow window;
	private UnityUIProperties properties;
	private EventSystem system;
	private string id;
	private bool setFocus = false;
	private RectTransform caret;

	void Start()
	{
		window = GetComponent<UnityUIWindow>();
		properties = GetComponent<UnityUIProperties>();
		
		// The dialog starts with an empty input and hides itself until Open is called.
		InputValue.text = "";
		gameObject.SetActive(false);
	}
	
	public string GetOpenId()
	{
		// Returns null while the dialog is closed, even though id keeps the last value given to
		// Open.
		if (!gameObject.activeSelf)
			return null;
		return id;
	}

	// Fields: id  - an unique identifier, returned by GetOpenId while the window is open
	//         title - title, should be short
	//         text - text, should be long
	//         submitCall - callback to the submit button (arg0 = text from input field)
	//         cancelCall - callback to the cancel button
	public void Open(string id, string title, string text, System.Action<string> submitCall, System.Action cancelCall = null)
	{
		this.id = id;
		
		UnityUIHelper.SetText(Title, Tr._(title));
		UnityUIHelper.SetText(Textbox, Tr._(text));
		
		gameObject.SetActive(true);
		
		// Listeners are replaced on every Open, so only the latest call's callbacks run.
		ButtonSubmit.onClick.RemoveAllListeners();
		ButtonSubmit.onClick.AddListener(() => 
		{
			// Strips newlines, carriage returns and tabs; for example, "ab\tc\n" becomes "abc".
			string cleanText = Regex.Replace(InputValue.text, @"\n|\r|\t", "");
			
			if (submitCall != null)
				submitCall(cleanText);
			
			// The input is cleared after the callback has received the cleaned text.
			InputValue.text = "";
			
			Close();
		});
		
		ButtonCancel.onClick.RemoveAllListeners();
		ButtonCancel.onClick.AddListener(() => 
		{
			// Cancel passes no text, and a null cancelCall just closes the dialog.
			if (cancelCall != null)
				cancelCall();
			
			InputValue.text = "";
			
			Close();
		});
		
		if (window != null && properties != null)
		{
			window.SetPosition(new Vector2(Screen.width * 0.5f - properties.Width * 0.5f, -Screen.height * 0.5f + properties.Height * 0.5f));
			window.SetSize(new Vector2(properties.Width, properties.Height));
		}
		
		UKMessenger.Broadcast("audio.play_sound", SoundOpen);
	}
	
	public void Close()
	{
		if (!gameObject.activeSelf)
		{
			return;
		}
		
		gameObject.SetActive(false);
		UKMessenger.Broadcast("audio.play_sound", SoundClose);
	}
}
