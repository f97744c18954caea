/*
 * Wires the three exit menu buttons in Start. Controls and Audio close the exit menu and then open
 * their own settings window, and each step is skipped when its window manager does not exist. Quit
 * disconnects the session.
 */
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UnityUIExitMenuSettings : MonoBehaviour
{
    public Button Controls;
    public Button Audio;
    public Button Quit;
    
    private void Start()
    {
        Controls.onClick.AddListener(() =>
        {
            // Closing first means the exit menu is not left open behind the settings window.
            if (UKUnitySingletonManuallyCreated<ExitMenuWindowManager>.Instance != null)
            {
                UKUnitySingletonManuallyCreated<ExitMenuWindowManager>.Instance.CloseExitMenu();
            }
    
            if (UKUnitySingletonManuallyCreated<ControlsWindowManager>.Instance != null)
            {
                UKUnitySingletonManuallyCreated<ControlsWindowManager>.Instance.OpenControls();
            }
        });
    
        Audio.onClick.AddListener(() =>
        {
            if (UKUnitySingletonManuallyCreated<ExitMenuWindowManager>.Instance != null)
            {
                UKUnitySingletonManuallyCreated<ExitMenuWindowManager>.Instance.CloseExitMenu();
            }
    
            if (UKUnitySingletonManuallyCreated<AudioWindowManager>.Instance != null)
            {
                UKUnitySingletonManuallyCreated<AudioWindowManager>.Instance.OpenAudio();
            }
        });
    
        Quit.onClick.AddListener(() =>
        {
            // Quit does not close the exit menu itself; it only calls Disconnect.
            UKUnitySingletonManuallyCreated<Session>.Instance.Disconnect();
        });
    }

}
