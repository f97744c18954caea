/*
 * Drives the key-binding settings panel. Start groups the UnityUIControlsButtonLink components
 * found under this object into keyInfoMap by input button, and Refresh fills each label from the
 * saved config. A capture begins with StartInputMode, which stores the chosen entry's UI parts in
 * the selected fields. Update then counts down, shows the seconds left and scans the keyboard
 * until BindInput binds a key or the timer runs out. When a capture ends by timeout, by binding or
 * through the "control.capture.stop" message, the code broadcasts "control.capture.stopped", saves
 * and binds through InputManager, and refreshes the hotkey labels on the skillbar and menu.
 */
using System.Collections.Generic;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIControls : UKUnitySingletonManuallyCreated<UnityUIControls>
{
    
    [System.Serializable]
    public class KeyInfo
    {
        public TMPro.TextMeshProUGUI Text;
        public GameObject ButtonStart;
        public GameObject ButtonEnd;
        public GameObject Active;
        public InputManager.Button InputButton;
        public bool IsLMBForbidden;
        public bool IsNumberForbidden;
    }

    /// <summary>
    /// Holds one entry per input button; several links may share a button, and each fills in the
    /// parts it has.
    /// </summary>
    Dictionary<InputManager.Button, KeyInfo> keyInfoMap = new Dictionary<InputManager.Button, KeyInfo>();

    /// <summary>
    /// timerMax is the number of seconds a capture waits for a key before giving up.
    /// </summary>
    [UnityEngine.Header("Options")]
    public int timerMax = 5;
    public Color ColorDefault;
    public Color ColorReady;
    public Color ColorFailure;

    /// <summary>
    /// Seconds left in the current capture; it counts down only while inputMode is true.
    /// </summary>
    float timer;
    bool inputMode;
    public bool IsInputMode
    {
        get { return inputMode; }
    }
    /// <summary>
    /// The selected fields belong to the button being captured, and StartInputMode must set them
    /// before Update, BindInput or EndInputMode use them.
    /// </summary>
    TMPro.TextMeshProUGUI selectedText;
    GameObject selectedActive;
    GameObject selectedButtonStart;
    GameObject selectedButtonEnd;
    InputManager.Button selectedButton;
    UnityUIGameInterface gameInterface;
    CanvasGroup inputBlocker;
    UnityUISkillbar skillbar;
    UnityUIMenu menu;
    
    void Start()
    {
        // Each lookup is optional; a missing part leaves its field null, and RefreshHotkeys skips
        // a null skillbar or menu.
        gameInterface = UKUnitySingletonManuallyCreated<UnityUIGameInterface>.Instance;
        if(gameInterface != null)
        {
            if (gameInterface.PointerArea != null)
            {
                inputBlocker = gameInterface.PointerArea.GetComponent<CanvasGroup>();
            }

            if (gameInterface.PlayerStatus != null)
            {
                skillbar = gameInterface.PlayerStatus.GetComponent<UnityUISkillbar>();
            }

            if (gameInterface.Menu != null)
            {
                menu = gameInterface.Menu.GetComponent<UnityUIMenu>();
            }
        }
        
        // Parts that a link leaves null do not overwrite what an earlier link with the same key
        // has set.
        foreach (UnityUIControlsButtonLink controlsLink in gameObject.EnumComponentsDeep<UnityUIControlsButtonLink>())
        {
            if (controlsLink.Button != null)
            {
                if(!keyInfoMap.ContainsKey(controlsLink.Key))
                {
                    keyInfoMap[controlsLink.Key] = new KeyInfo() { InputButton = controlsLink.Key };
                }
                
                // Assign button to binding
                keyInfoMap[controlsLink.Key].ButtonStart = controlsLink.Button.gameObject;
            }
            if(controlsLink.ButtonAbort != null)
            {
                if(!keyInfoMap.ContainsKey(controlsLink.Key))
                {
                    keyInfoMap[controlsLink.Key] = new KeyInfo() { InputButton = controlsLink.Key };
                }
                keyInfoMap[controlsLink.Key].ButtonEnd = controlsLink.ButtonAbort.gameObject;
            }
            if(controlsLink.Text != null)
            {
                if(!keyInfoMap.ContainsKey(controlsLink.Key))
                {
                    keyInfoMap[controlsLink.Key] = new KeyInfo() { InputButton = controlsLink.Key };
                }
                keyInfoMap[controlsLink.Key].Text = controlsLink.Text;
            }
            if(controlsLink.Active != null)
            {
                if(!keyInfoMap.ContainsKey(controlsLink.Key))
                {
                    keyInfoMap[controlsLink.Key] = new KeyInfo() { InputButton = controlsLink.Key };
                }
                keyInfoMap[controlsLink.Key].Active = controlsLink.Active.gameObject;
            }
            // The forbidden flags come from whichever link for this key is seen last.
            keyInfoMap[controlsLink.Key].IsLMBForbidden = controlsLink.IsLMBForbidden;
            keyInfoMap[controlsLink.Key].IsNumberForbidden = controlsLink.IsNumberForbidden;
        }

        // Ends a capture from outside: shows the button's current binding, saves it and refreshes
        // the hotkeys.
        UKMessenger.AddListener("control.capture.stop", gameObject, () =>
                {
                    inputMode = false;
                    if(selectedText != null)
                        selectedText.text = InputManager.Instance.KeyCodeToString(InputManager.Instance.GetCurrentKeyCodeByButton(selectedButton));
                    UKMessenger.Broadcast("control.capture.stopped");
                    InputManager.Instance.SaveAndBindCustom();
                    RefreshHotkeys();
                });
        Refresh();
    }
	
    public void BindCustom()
    {
        UKUnitySingletonManuallyCreated<InputManager>.Instance.BindCustom();
    }

    /// <summary>
    /// Clears the custom bindings, saves and rebinds, then refreshes the hotkeys and the labels
    /// from the newly saved config.
    /// </summary>
    public void Reset()
    {		
        UKUnitySingletonManuallyCreated<InputManager>.Instance.ResetCustom();
        UKUnitySingletonManuallyCreated<InputManager>.Instance.SaveAndBindCustom();
        RefreshHotkeys();
        Refresh();
    }

    public void Refresh()
    {
        foreach (var keyInfo in keyInfoMap)
        {
            // Labels here come from the saved config, while the capture code reads the current
            // binding.
            keyInfo.Value.Text.text = UKUnitySingletonManuallyCreated<InputManager>.Instance.KeyCodeToString(UKUnitySingletonManuallyCreated<InputManager>.Instance.GetKeyCodeFromConfig(keyInfo.Key));
        }
    }

    void Update()
    {
        if(inputMode)
        {
            // The timer drops by each frame's time; when it reaches zero, the capture ends and the
            // binding stays as it was.
            timer -= Time.deltaTime;
            if(timer <= 0f)
            {
                inputMode = false;
                selectedButtonStart.SetActive(true);
                selectedButtonEnd.SetActive(false);
                selectedText.color = ColorDefault;
                selectedText.text = UKUnitySingletonManuallyCreated<InputManager>.Instance.KeyCodeToString(UKUnitySingletonManuallyCreated<InputManager>.Instance.GetCurrentKeyCodeByButton(selectedButton));
                selectedActive.SetActive(false);

                UKMessenger.Broadcast("control.capture.stopped");

                UKUnitySingletonManuallyCreated<InputManager>.Instance.SaveAndBindCustom();
                RefreshHotkeys();
            }
            else
            {
                string txt = Tr._("SETTINGS.ENTER_KEY");
                // With timerMax 5, the label starts as the translated prompt followed by "(5)" and
                // counts down as seconds pass.
                UnityUIHelper.SetText(selectedText, string.Format("{0} ({1})", txt, Mathf.RoundToInt(timer)));
            }
            // Scan for input display key and store it
            foreach( KeyCode keyCode in System.Enum.GetValues(typeof(KeyCode)))
            {
                if(Input.GetKeyDown(keyCode))
                {
                    // Left mouse is never bound by this scan; it can only be bound through the
                    // Active button's ClickInput.
                    if(keyCode == KeyCode.Mouse0)
                        return;

                    var kcode = keyCode;

                    // Bind
                    BindInput(kcode);
                }
            }
        }
    }

    /// <summary>
    /// Returns the key to store. A forbidden left mouse or digit key shows a popup and is swapped
    /// for the button's saved key, so the binding stays as configured. Buttons not in keyInfoMap
    /// pass through unchanged.
    /// </summary>
    private KeyCode FilterStupidKeyCodes(KeyCode kcode, InputManager.Button button)
    {
        if(keyInfoMap.ContainsKey(button))
        {
            if(kcode == KeyCode.Mouse0 && keyInfoMap[button].IsLMBForbidden)
            {
                UKMessenger.Broadcast("popup.show", Tr._("For your own savety you can not bind LMB here."));
                return UKUnitySingletonManuallyCreated<InputManager>.Instance.GetKeyCodeFromConfig(button);
            }

            if(kcode == KeyCode.Alpha0
            || kcode == KeyCode.Alpha1
            || kcode == KeyCode.Alpha2
            || kcode == KeyCode.Alpha3
            || kcode == KeyCode.Alpha4
            || kcode == KeyCode.Alpha5
            || kcode == KeyCode.Alpha6
            || kcode == KeyCode.Alpha7
            || kcode == KeyCode.Alpha8
            || kcode == KeyCode.Alpha9)
            {
                if(keyInfoMap[button].IsNumberForbidden)
                {
                    UKMessenger.Broadcast("popup.show", Tr._("For your own savety you can not bind Key 0-9 here."));
                    return UKUnitySingletonManuallyCreated<InputManager>.Instance.GetKeyCodeFromConfig(button);
                }
            }
        }
        return kcode;
    }
    
    /// <summary>
    /// Binds the filtered key to the button chosen by StartInputMode. The label then shows that
    /// key's text, which CheckDoubleAssignment uses to clear other buttons bound to the same key.
    /// </summary>
    public void BindInput(KeyCode keyCode)
    {
        // Adjust output filter stuff
        keyCode = FilterStupidKeyCodes(keyCode, selectedButton); 
        
        // Bind
        UKUnitySingletonManuallyCreated<InputManager>.Instance.SetCurrentKeyCodeByButton(selectedButton, keyCode);

        // Update UI
        selectedButtonStart.SetActive(true);
        selectedButtonEnd.SetActive(false);
        selectedText.color = ColorDefault;
        selectedText.text = UKUnitySingletonManuallyCreated<InputManager>.Instance.KeyCodeToString(keyCode);
        selectedActive.SetActive(false);
        inputMode = false;
        CheckDoubleAssignment(selectedButton, selectedText.text);

        UKMessenger.Broadcast("control.capture.stopped");
        UKUnitySingletonManuallyCreated<InputManager>.Instance.SaveAndBindCustom();
        RefreshHotkeys();
    }
	
    public void StartInputMode(InputManager.Button button)
    {
        // The button must have an entry with all four parts set, since each part is used right
        // away.
        timer = timerMax;
        selectedButtonStart = keyInfoMap[button].ButtonStart;
        selectedButtonEnd = keyInfoMap[button].ButtonEnd;
        selectedText = keyInfoMap[button].Text;
        selectedActive = keyInfoMap[button].Active;
        selectedButton = button;
		
        selectedText.color = ColorReady;
        selectedButtonStart.SetActive(false);
        selectedButtonEnd.SetActive(true);
        selectedActive.SetActive(true);
        inputMode = true;

        UKMessenger.Broadcast("control.capture.started");
    }

    public void EndInputMode(InputManager.Button button)
    {
        // Zeroing the timer and clearing inputMode stop Update's countdown and scan; the binding
        // is left unchanged and nothing is saved.
        timer = 0f;
        selectedText.color = ColorDefault;
        selectedButtonStart.SetActive(true);
        selectedButtonEnd.SetActive(false);
        selectedActive.SetActive(false);
        inputMode = false;
        UKMessenger.Broadcast("control.capture.stopped");
    }

    /// <summary>
    /// Matches by label text, not by key code: any other button whose label equals text is set to
    /// KeyCode.None and relabelled, so a key just bound is taken off every other listed button.
    /// </summary>
    public void CheckDoubleAssignment(InputManager.Button button, string text)
    {
        foreach (var assignment in keyInfoMap.Values)
        {
            if (assignment.InputButton != button && assignment.Text.text == text)
            {
                UKUnitySingletonManuallyCreated<InputManager>.Instance.SetCurrentKeyCodeByButton(assignment.InputButton, KeyCode.None);
                assignment.Text.text = UKUnitySingletonManuallyCreated<InputManager>.Instance.KeyCodeToString(UKUnitySingletonManuallyCreated<InputManager>.Instance.GetCurrentKeyCodeByButton(assignment.InputButton));
            }
        }
    }

    /// <summary>
    /// Shows or hides the panel by flipping the parent object's active state; Open and Close call
    /// it only when that state differs.
    /// </summary>
    public void Toggle()
    {
        var go = CachedTransform.parent.gameObject;
        go.SetActive(!go.activeSelf);
    }

    public void Open()
    {
        if (!IsOpen())
        {
            Toggle();
        }
    }

    public void Close()
    {
        if (IsOpen())
        {
            Toggle();
        }
    }

    public bool IsOpen()
    {
        var go = CachedTransform.parent.gameObject;
        return go.activeSelf;
    }

    /// <summary>
    /// Skillbar and menu may be null when the game interface or their components were not found.
    /// </summary>
    void RefreshHotkeys()
    {
        if (skillbar != null)
        {
            skillbar.RefreshHotkeys();
        }
        if (menu != null)
        {
            menu.RefreshHotkeys();
        }
    }
}
