/*
 * Shows a push-to-talk status line. While talking, it shows the current channel in its configured
 * colour; otherwise it shows a hint naming the key bound to voice chat. The voice.ptt.active
 * message updates the shared state and redraws, and keybindings.changed redraws so the hint shows
 * the new key.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using TalGameCommon.Utils;
using PrilaRia;
using TalGame.Common;
using UnityEngine;
using TalGameCommon.Utils.Base;

public class UnityUIVoiceActive: MonoBehaviour
{
    public TextMeshProUGUI ActiveVoiceText;
    public List<colorStruct> ChannelColors;

    [System.Serializable]
    public class colorStruct
    {
        public string channelName;
        public Color color;
    }

    bool isActive;
    string currentChannel;

    void Start()
    {
        UKMessenger.AddListener("keybindings.changed", gameObject, RefreshKeybinding);

        UKMessenger.AddListener<bool, string, bool>("voice.ptt.active", gameObject, (active, channel, isSilence) =>
        {
            ActiveVoiceText.gameObject.SetActive(!isSilence);
            // A channel named Nowhere counts as not talking, so the key hint is shown instead.
            isActive = active && channel != "Nowhere";
            currentChannel = channel;
            RefreshKeybinding();
        });
    }

    void RefreshKeybinding()
    {
        if (isActive)
        {
            Color channelColor = Color.white;
            // Channels missing from ChannelColors fall back to white; if a name appears twice, the
            // first entry wins.
            if (ChannelColors.Any(it => it.channelName == currentChannel))
            {
                channelColor = ChannelColors.FirstOrDefault(it => it.channelName == currentChannel).color;
            }
            string colorHex = HexRGB.ColorToHex(channelColor);
            UnityUIHelper.SetTextFormat(ActiveVoiceText, Tr._("Talking to <color={0}>{1}</color>"), colorHex, currentChannel);
        }
        else
        {
            UnityUIHelper.SetTextFormat(ActiveVoiceText, Tr._("Press <color=#{0}>[{1}]</color> for voice chat"), "55AEDAFF", UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.ACTIVATE_VOICE_CHAT));
        }
    }
}
