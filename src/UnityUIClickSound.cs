/*
 * Plays a UI sound by broadcasting "audio.play_sound" with a sound name. This happens when the
 * assigned button is clicked, the toggle changes or the slider moves. Each handler is kept in a
 * field, so OnEnable can remove the previous one before adding its replacement. Repeated enabling
 * therefore leaves one listener per control. A toggle switched off uses SoundNameToggleOff when
 * that name is set.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UnityUIClickSound : MonoBehaviour {
	public float SoundLoopDelay = 1f;
	public Button Button;
	public Toggle Toggle;
	public Slider Slider;
	public string SoundName;
	public string SoundNameToggleOff;

	private bool soundLocked;
	private UnityAction actionButton;
	private UnityAction<bool> actionToggle;
	private UnityAction<float> actionSlider;

	void OnEnable()
	{
		if (Button != null) {
			// Removing the old delegate is needed because a new lambda instance would not match it
			// on a later removal.
			if (actionButton != null) {
				Button.onClick.RemoveListener(actionButton);
			}
			actionButton = () => {
				UKMessenger.Broadcast<string>("audio.play_sound", SoundName);
			};
			Button.onClick.AddListener(actionButton);
		}

		if (Toggle != null) {
			if (actionToggle != null) {
				Toggle.onValueChanged.RemoveListener(actionToggle);
			}
			actionToggle = (toggle) => {
                // An empty SoundNameToggleOff makes both toggle states play SoundName.
                UKMessenger.Broadcast<string>("audio.play_sound", toggle || string.IsNullOrEmpty(SoundNameToggleOff) ? SoundName : SoundNameToggleOff);
            };
			Toggle.onValueChanged.AddListener(actionToggle);
		}

		if (Slider != null) {
            UnlockLoopSound();
            // Resets soundLocked once now and then every SoundLoopDelay seconds.
            InvokeRepeating("UnlockLoopSound", SoundLoopDelay, SoundLoopDelay);
            if (actionSlider != null) {
				Slider.onValueChanged.RemoveListener(actionSlider);
			}
			actionSlider = (a) => {
                UKMessenger.Broadcast<string>("audio.play_sound", SoundName);
			};
			Slider.onValueChanged.AddListener(actionSlider);
		}
	}

    void UnlockLoopSound()
    {
        soundLocked = false;
    }
}
