/*
 * Singleton message popup, opened by a configurable messenger message and closed by "popup.hide".
 * Opening it while hidden sets the translated text and shows the popup fully transparent at a
 * default centered size. A coroutine then waits a few frames for the text layout, sizes the window
 * to the text plus borders within min and max limits, re-centers it and makes it opaque. Opening
 * it while already shown appends the new line, unless the current text already contains it, and
 * runs the resize again. Nothing opens while the local player is spectating.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

using TalGameCommon.Utils;

public class UnityUIPopup : UKUnitySingletonManuallyCreated<UnityUIPopup>
{
	public TextMeshProUGUI Textbox;
	
	public string Message;
	public TextAsset TestText;
	
	public Vector4 BorderToTextLTRB;
	
	public int FramesToWaitUntilAdjust = 3;
	
	public string SoundOpen;
	public string SoundClose;

	private UnityUIWindow window;
	private UnityUIProperties properties;
	
	CanvasGroup canvasGroup;
	
	void Start()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		window = GetComponent<UnityUIWindow>();
		properties = GetComponent<UnityUIProperties>();
		
		gameObject.SetActive(false);
		
		UKMessenger.AddListener<string>(Message, gameObject, (string text) => 
		{
			OpenPopup(text);
		});
		
		UKMessenger.AddListener("popup.hide", gameObject, () => 
		{
			ClosePopup();
		});
		
		// When a test text asset is assigned, its text is shown as soon as the popup starts.
		if (this.TestText != null)
		{
			OpenPopup(this.TestText.text);
		}

	}
	
	public void OpenPopup(string text)
	{
		bool isSpectatorMode = false;
		if (LocalControlled.Instance != null
			&& LocalControlled.Instance.GetBodyState() != null
			&& LocalControlled.Instance.GetBodyState().IsSpectator)
		{
			isSpectatorMode = true;
		}

		if (isSpectatorMode)
			return;
			
		if (gameObject.activeSelf)
		{
			string previousLine = Textbox.text;
			string newLine = Tr._(text);
			
			// This is a substring test, so a new line contained in an earlier one is also dropped;
			// for example, with "Door locked" already shown, "locked" is skipped.
			if (previousLine != null && newLine != null && previousLine.Contains(newLine))
			{
				return;
			}
			
			// Any pending resize is stopped so that only the size of the latest text is applied.
			StopAllCoroutines();
			StartCoroutine(CoAdjustSizeAndPosition(window, properties));
			
			// The coroutine only measures after its frame wait, by which time this appended text
			// is in place.
			UnityUIHelper.SetTextFormat(Textbox, "{0}\n{1}", previousLine, newLine);
		
			return;
		}
		
		UnityUIHelper.SetText(Textbox, Tr._(text));
			
		// The popup stays transparent until the coroutine has measured the text and set alpha back
		// to 1.
		canvasGroup.alpha = 0.0f;
		gameObject.SetActive(true);
		if (window != null && properties != null)
		{
			StopAllCoroutines();
			StartCoroutine(CoAdjustSizeAndPosition(window, properties));
			
			// Centers the window horizontally, with y counted downward as negative; a 1920×1080
			// screen with 400×200 gives (760, -440).
			window.SetPosition(new Vector2(Screen.width * 0.5f - properties.Width * 0.5f, -Screen.height * 0.5f + properties.Height * 0.5f));
			window.SetSize(new Vector2(properties.Width, properties.Height));
		}
		
		UKMessenger.Broadcast("audio.play_sound", SoundOpen);
	}
	
	IEnumerator CoAdjustSizeAndPosition(UnityUIWindow window, UnityUIProperties properties)
	{
		int i;
		
		// Waits FramesToWaitUntilAdjust end-of-frame points (3 by default) before reading the text
		// size.
		for (i = 0; i < FramesToWaitUntilAdjust; ++i)
		{
			yield return new WaitForEndOfFrame();
		}
		
		Vector2 size = Textbox.GetComponent<RectTransform>().rect.size;
		
		// BorderToTextLTRB holds left, top, right and bottom, so text of 300×80 with borders (10,
		// 20, 10, 20) gives 320×120 before clamping.
		size.x += this.BorderToTextLTRB[0] + this.BorderToTextLTRB[2];
		size.y += this.BorderToTextLTRB[1] + this.BorderToTextLTRB[3];
		
		size.x = Mathf.Clamp(size.x, properties.MinWidth, properties.MaxWidth);
		size.y = Mathf.Clamp(size.y, properties.MinHeight, properties.MaxHeight);

		window.SetPosition(new Vector2(Screen.width * 0.5f - size.x * 0.5f, -Screen.height * 0.5f + size.y * 0.5f));
		window.SetSize(new Vector2(size.x, size.y));
		
		canvasGroup.alpha = 1.0f;
	}
	
	public void ClosePopup()
	{
		if (!gameObject.activeSelf)
		{
			return;
		}
		
		gameObject.SetActive(false);
		UKMessenger.Broadcast("audio.play_sound", SoundClose);
	}
}
