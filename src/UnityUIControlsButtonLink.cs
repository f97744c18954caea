/*
 * Ties one input button to its controls in the settings panel. Start wires the start, abort and
 * Active buttons to UnityUIControls and leaves only the start button visible until a capture
 * begins.
 */
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIControlsButtonLink : MonoBehaviour
{
    public UnityUIControls Controls;
    public Button Button;
    public Button ButtonAbort;
    public TMPro.TextMeshProUGUI Text;
    public Image Image;
    public Button Active;
    public InputManager.Button Key;
    public bool IsLMBForbidden;
    public bool IsNumberForbidden;

    void Start()
    {
        if(Button != null)
        {
            Button.onClick.AddListener(StartInputMode);
            Button.gameObject.SetActive(true);
        }

        if(ButtonAbort != null)
        {
            ButtonAbort.onClick.AddListener(EndInputMode);
            ButtonAbort.gameObject.SetActive(false);
        }

        if(Active != null)
        {	
            Active.onClick.AddListener(ClickInput);
            Active.gameObject.SetActive(false);
        }
    }
	
    public void StartInputMode()
    {
        // Ignored while any capture is running, so only one button is captured at a time.
        if (!Controls.IsInputMode)
        {
            Controls.StartInputMode(Key);
        }
    }
    public void EndInputMode()
    {
        Controls.EndInputMode(Key);   
    }

    public void ClickInput()
    {
        // Binds left mouse, which the key scan in UnityUIControls.Update never binds.
        Controls.BindInput(KeyCode.Mouse0);
    }
}
