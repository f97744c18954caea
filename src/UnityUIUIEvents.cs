/*
 * Relays chat focus and unfocus UI events to any listener as the unityui.chat_focus and
 * unityui.chat_unfocus broadcasts.
 */
using UnityEngine;
using TalGameCommon.Utils;
using System.Security.Cryptography;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TalGameCommon.Utils.Base;
using PrilaRia;
using TalGame.Common;

public class UnityUIUIEvents: MonoBehaviour {
    public void OnChatFocus() {
        UKMessenger.Broadcast("unityui.chat_focus");
    }

    public void OnChatUnfocus() {
        UKMessenger.Broadcast("unityui.chat_unfocus");
    }    
}
