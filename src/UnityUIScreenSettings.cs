/*
 * Keeps the Controls and Audio images tinted to show whether the matching settings window is open,
 * by polling both window managers each frame. The last seen open state of each window is cached,
 * so a color is written only when that state changes. A missing manager instance leaves its image
 * untouched.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIScreenSettings : MonoBehaviour
{
    public Image Controls;

    public Image Audio;

    public Color Default;

    public Color Highlight;
    
    /// <summary>
    /// Starts false, so an image keeps its editor color until its window first reports open.
    /// </summary>
    private bool isControlsActive = false;

    private bool isAudioActive = false;

    private void Update()
    {
        if (UKUnitySingletonManuallyCreated<ControlsWindowManager>.Instance != null && isControlsActive != UKUnitySingletonManuallyCreated<ControlsWindowManager>.Instance.IsControlsOpen)
        {
            isControlsActive = UKUnitySingletonManuallyCreated<ControlsWindowManager>.Instance.IsControlsOpen;

            if (isControlsActive)
            {
                Controls.color = Highlight;
            }
            else
            {
                Controls.color = Default;
            }            
        }
        if (UKUnitySingletonManuallyCreated<AudioWindowManager>.Instance != null && isAudioActive != UKUnitySingletonManuallyCreated<AudioWindowManager>.Instance.IsAudioOpen)
        {
            isAudioActive = UKUnitySingletonManuallyCreated<AudioWindowManager>.Instance.IsAudioOpen;

            if (isAudioActive)
            {
                Audio.color = Highlight;
            }
            else
            {
                Audio.color = Default;
            }
        }
    }
}
