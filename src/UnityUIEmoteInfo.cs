/*
 * Shows either a quick-shout hint or an emote panel, depending on the input manager's emote
 * binding mode. It lists the configured shout lines, and when a numbered emote button is pressed
 * it sends the matching line as a shout chat message. OnEnable fills the hint, list and panel and
 * subscribes to the static button event, and OnDisable removes that subscription. Update polls the
 * binding mode and redraws the panel only when it differs from the last drawn state.
 */
using UnityEngine;
using TalGameCommon.Utils;

public class UnityUIEmoteInfo : MonoBehaviour
{
    public UnityUIGameInterfaceWrite GameInterface;
    public TMPro.TextMeshProUGUI EmoteText;
    public GameObject EmotePanel;
    public TMPro.TextMeshProUGUI Shortcut;
    public TMPro.TextMeshProUGUI TextList;
    public string[] TextLines;
    
    void Start()
    {
        // The listener is registered with this gameObject, so the key hint is rewritten whenever
        // key bindings change.
        UKMessenger.AddListener("keybindings.changed", gameObject, RefreshKeybinding);
    }

    /// <summary>
    /// Binding mode as last applied by RefreshPanel; Update compares against it so the panel is
    /// redrawn only on a change.
    /// </summary>
    private bool lastEmoteState;
    private KeyCode currentKeyBinding;

    public void Update()
    {
        if (UKUnitySingletonManuallyCreated<InputManager>.Instance != null)
        {
            if (lastEmoteState != UKUnitySingletonManuallyCreated<InputManager>.Instance.EmoteBindingMode)
            {
                RefreshPanel();
            }
        }
    }

    private void OnEnable()
    {
        RefreshKeybinding();
        RefreshList();
        RefreshPanel();

        if (UKUnitySingletonManuallyCreated<InputManager>.Instance != null)
        {
            // Without an input manager instance at enable time no handler is added, so number
            // buttons do nothing until the object is enabled again.
            InputManager.EvOnButtonDown += InputManager_EvOnButtonDown;
        }
    }

    private void OnDisable()
    {
        InputManager.EvOnButtonDown -= InputManager_EvOnButtonDown;
    }

    private void InputManager_EvOnButtonDown(InputManager.Button button)
    {
        // Each EMOTE_NUMBER_n button maps to index n in TextLines; other buttons are ignored.
        if (button == InputManager.Button.EMOTE_NUMBER_0) { SendEmoteText(0); }
        else if (button == InputManager.Button.EMOTE_NUMBER_1) { SendEmoteText(1); }
        else if (button == InputManager.Button.EMOTE_NUMBER_2) { SendEmoteText(2); }
        else if (button == InputManager.Button.EMOTE_NUMBER_3) { SendEmoteText(3); }
        else if (button == InputManager.Button.EMOTE_NUMBER_4) { SendEmoteText(4); }
        else if (button == InputManager.Button.EMOTE_NUMBER_5) { SendEmoteText(5); }
        else if (button == InputManager.Button.EMOTE_NUMBER_6) { SendEmoteText(6); }
        else if (button == InputManager.Button.EMOTE_NUMBER_7) { SendEmoteText(7); }
        else if (button == InputManager.Button.EMOTE_NUMBER_8) { SendEmoteText(8); }
        else if (button == InputManager.Button.EMOTE_NUMBER_9) { SendEmoteText(9); }
    }

    public void SendEmoteText(int id)
    {
        // Ids past the end of TextLines are ignored, so a button for an unconfigured slot sends
        // nothing and broadcasts nothing.
        if (id < TextLines.Length)
        {
            UKMessenger.Broadcast("opportunity.solve", "opt_chat_quick_shout");
            string text = TextLines[id];
            GameInterface.Chat(TalGameCommon.Data.ChatMessageType.Shout, text);
        }
    }

    public void RefreshPanel()
    {
        // A missing input manager counts as binding mode off, so the hint text is shown and the
        // panel is hidden.
        lastEmoteState = (UKUnitySingletonManuallyCreated<InputManager>.Instance != null && UKUnitySingletonManuallyCreated<InputManager>.Instance.EmoteBindingMode);
        EmoteText.gameObject.SetActive(!lastEmoteState);
        EmotePanel.SetActive(lastEmoteState);
    }

    public void RefreshKeybinding()
    {
        if (UKUnitySingletonManuallyCreated<InputManager>.Instance != null)
        {
            UnityUIHelper.SetTextFormat(EmoteText, Tr._("INGAME_UI.PRESS_KEY_FOR_QUICK_SHOUT"), "55AEDA", UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.TOGGLE_EMOTE));
            UnityUIHelper.SetTextFormat(Shortcut, Tr._("INGAME_UI.PRESS_KEY_TO_CLOSE"), UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.TOGGLE_EMOTE));
        }
    }

    public void RefreshList()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        for (int i = 0; i < TextLines.Length; i++)
        {
            // Labels run 1 to 9 and then wrap to 0: index 0 shows [1], and index 9 shows (9+1)%10
            // = [0].
            builder.AppendFormat("<color=#{0}>[{1}]</color>  {2}", "55AEDA", (i + 1) % 10, TextLines[i].@_());
            if (i < TextLines.Length - 1)
            {
                builder.AppendFormat("\n");
            }
        }
        UnityUIHelper.SetText(TextList, builder.ToString());
    }
}
