using UnityEngine;
using UnityEngine.UI;

using TalGameCommon.Utils;


using TMPro;

/// <summary>
/// A screen corresponds to a window in the game. There may be multiple
/// instances of one screen class. These screens are activated from the FSM
/// OutOfGameMenu and managed by UnityUIScreenManager.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UnityUIScreen : MonoBehaviour
{
    /// <summary>
    /// Message to listen to in order to call Show.
    /// </summary>
    public string MessageShow;
	/// <summary>
    /// Message to listen to in order to call Hide.
    /// </summary>
	public string MessageHide;
	/// <summary>
    /// Screen canvas
    /// </summary>
	public CanvasGroup canvas;

    /// <summary>
    /// Components to disable or enable on show/hide
    /// </summary>
    public MonoBehaviour[] ComponentsToggle;

	/// <summary>
    /// UI Objects which will appear when the screen shows up
    /// </summary>
    public CanvasGroup[] ShowGameObjects;

	/// <summary>
    /// UI Objects which will disappear when the screen shows up
    /// </summary>
    public CanvasGroup[] HideGameObjects;

    /// <summary>
    /// Corresponding state of the state machine
    /// </summary>
    public FSMOutOfGameMenu.State State;

	/// <summary>
	/// Sprite button to make a sound while openning every out of game screen
	/// </summary>
    public string SoundIntro;
    
	/// <summary>
	/// Sprite button to make a sound while closing every out of game screen
	/// </summary>
    public string SoundOutro;

    /// <summary>
    /// Cached in Start. A Hide called before that, such as the one in Awake, skips hiding the
    /// tooltip.
    /// </summary>
    private UnityUITooltipArea TooltipArea;

    /// <summary>
    /// <c>true</c> iff the screen's CanvasGroup is visible on the screen
    /// </summary>
    public bool IsVisible
    {
        get { return this.canvas.interactable; }
    }

    private void Awake()
    {
        // fill parent
        var rectTransform = transform.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            rectTransform.position = new Vector3(0f, 0f, 0f);
            rectTransform.anchoredPosition = new Vector2(0f, 0f);
            rectTransform.anchorMin = new Vector2(0f, 0f);
            rectTransform.anchorMax = new Vector2(1f, 1f);
            rectTransform.sizeDelta = new Vector2(0f, 0f);
        }
        // Every screen starts hidden, before any message listener is registered.
        Hide();
    }

	/// <summary>
	/// Initialization for out of game screens, it listen to both messages
	/// corresponding to show and hide the screen.
	/// </summary>
    private void Start()
    {
        // Listeners are tied to this gameObject.
        UKMessenger.AddListener(MessageShow, this.gameObject, () => {
            this.Show();
        });
        UKMessenger.AddListener(MessageHide, this.gameObject, () => {
            this.Hide();
        });

        TooltipArea = UKUnitySingletonManuallyCreated<UnityUITooltipArea>.Instance;
    }

	/// <summary>
	/// Call this method if you want to let the the user see the out of game screen.
	/// </summary>
    public void Show()
    {
		this.canvas.alpha = 1f;
		this.canvas.interactable = true;
		this.canvas.blocksRaycasts = true;

        foreach (MonoBehaviour component in this.ComponentsToggle)
        {
            component.enabled = true;
        }

        foreach(CanvasGroup showCanvas in this.ShowGameObjects)
        {
            showCanvas.alpha = 1f;
            showCanvas.interactable = true;
            showCanvas.blocksRaycasts = true;
        }

		// These groups stay hidden after Hide; nothing here restores them.
		foreach(CanvasGroup hideCanvas in this.HideGameObjects)
        {
            hideCanvas.alpha = 0f;
            hideCanvas.interactable = false;
			hideCanvas.blocksRaycasts = false;
        }

        gameObject.BroadcastMessage("OnScreenShow", SendMessageOptions.DontRequireReceiver);
        Tracking.TrackEvent("screen", "show", State.ToString());

        if (!string.IsNullOrEmpty(this.SoundIntro))
        {
            UKMessenger.Broadcast("audio.play_sound", this.SoundIntro);
        }
    }

	/// <summary>
	/// Call this method before to hide the out of game screen.
	/// </summary>
    public void Hide()
    {
		this.canvas.alpha = 0f;
        this.canvas.interactable = false;
		this.canvas.blocksRaycasts = false;

        foreach (MonoBehaviour component in this.ComponentsToggle)
        {
            component.enabled = false;
        }

		// Hide tooltips
		if (TooltipArea != null) TooltipArea.Tooltip.Hide();

        // Children get OnScreenHide even when the screen was already hidden, as happens from
        // Awake.
        gameObject.BroadcastMessage("OnScreenHide", SendMessageOptions.DontRequireReceiver);

        if (!string.IsNullOrEmpty(this.SoundOutro))
        {
            UKMessenger.Broadcast("audio.play_sound", this.SoundOutro);
        }
    }
}
