using System.Linq;

using TalGameCommon.Utils;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a random hint while the game is in the Loading state.
/// </summary>
public class UnityUIScreenHints : MonoBehaviour
{
	/// <summary>
	/// Source file of screen hints
	/// </summary>
	public TextAsset TextFile;

	/// <summary>
	/// The displayed texts
	/// </summary>
	public Text TextDescription;

	/// <summary>
	/// UI canvas to fade in and out
	/// </summary>
	public CanvasGroup Canvas;

	/// <summary>
	/// Fade out speed
	/// </summary>
	public AnimationCurve FadeOut;

	/// <summary>
	/// Maximum time to display a message
	/// </summary>
	public float MaxTimeFadeOut = 30;

	//------------------------------------------------------------------------
	string[] screenHints = null; // clue anzeigen

	private void Start()
	{
		// Starts inactive. Listeners are tied to this gameObject and are registered before
		// deactivation takes effect for later messages.
		gameObject.SetActive(false);

		UKMessenger.AddListener<PrilaRia.GameState>("state.enter", gameObject, gameState =>
		{
			if (gameState == PrilaRia.GameState.Loading)
				Show();
		});

		UKMessenger.AddListener<PrilaRia.GameState>("state.leave", gameObject, gameState =>
		{
			if (gameState == PrilaRia.GameState.Loading)
				Hide();
		});
	}

	/// <summary>
	/// Each activation picks a new hint and resets the fade to fully visible.
	/// </summary>
	private void OnEnable()
	{
		RandomizeMessage();
		Canvas.alpha = 1;
	}

	public void RandomizeMessage()
	{
		// Splits on newlines and drops blank lines. Each line is trimmed and then localized.
		screenHints = TextFile.text.Split(new char[] { '\n' }).Where<string>(line => line != null && line.Trim().Length > 0).ToArray();
		// With no hints, the previous text stays.
		if (screenHints.Length == 0) return;
		var k = UnityEngine.Random.Range(0, screenHints.Length);
		var str = screenHints[k];

		TextDescription.text = str.Trim().t();
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
