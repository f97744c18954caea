/*
 * Turns UI actions into game-side calls: sending chat, toggling windows, logging out, answering
 * clan invites and tracking opportunities. Chat checks and tracks the message, reports a tutorial
 * opportunity for its channel, then hands the message to the in-game state. Window toggles go
 * through the input manager as injected buttons. The other methods forward to the session, in-game
 * state or opportunities singletons. The class keeps no state, so its public methods can be wired
 * to UI events and called in any order.
 */
using UnityEngine;
using UnityEngine.UI;
using PrilaRia;
using TalGameCommon.Data;
using TMPro;
using TalGameCommon;

// Handles UI Elements that do any action and may not be inside templates.
public class UnityUIGameInterfaceWrite : MonoBehaviour
{
    // Try to send a chat message
    public void Chat (ChatMessageType type, string text)
    {
        // Null, empty and whitespace-only text such as "   " is dropped before any tracking or
        // sending happens.
        if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
        {
            return;
        }

        // Tracking runs only for text that passed the check above, so blank submissions are never
        // counted.
        Tracking.Track("/chat/send", "click");

        // Tutorial Opportunity 
        switch (type)
        {
            // Each channel solves its own tutorial opportunity key. A type not listed here still
            // sends the message but solves nothing.
            case ChatMessageType.TYPE_LOCAL: UKMessenger.Broadcast("opportunity.solve", "opt_chat_local"); break;
            case ChatMessageType.TYPE_CLAN: UKMessenger.Broadcast("opportunity.solve", "opt_chat_clan"); break;
            case ChatMessageType.TYPE_GLOBAL: UKMessenger.Broadcast("opportunity.solve", "opt_chat_global"); break;
            case ChatMessageType.TYPE_HELP: UKMessenger.Broadcast("opportunity.solve", "opt_chat_help"); break;
            case ChatMessageType.TYPE_WHISPER: UKMessenger.Broadcast("opportunity.solve", "opt_chat_whisper"); break;
        }

        // The raw text is sent, not the trimmed copy used in the check, so leading and trailing
        // spaces reach the game state.
        InGameState.Instance.SendChat(Game.Instance, type, text);
    }

    public void ToggleInputMode()
    {
        // Input mode switching goes out as a broadcast with no arguments, so whatever listens to
        // this message decides the new mode.
        UKMessenger.Broadcast("ui.toggle_input_mode");
    }

    public void ToggleInventory()
    {
        // Window toggles inject the matching button into the input manager instead of opening
        // windows here, so they act like a press of that button.
        InputManager.Instance.InjectButton(InputManager.Button.OPEN_INVENTORY);
    }

    public void ToggleCharacterStats()
    {
        InputManager.Instance.InjectButton(InputManager.Button.OPEN_STATS);
    }

    public void ToggleStatistics()
    {
        InputManager.Instance.InjectButton(InputManager.Button.OPEN_STATISTICS);
    }

    public void ToggleParty()
    {
        InputManager.Instance.InjectButton(InputManager.Button.OPEN_PARTY);
    }

    public void ToggleSkills()
    {
        InputManager.Instance.InjectButton(InputManager.Button.OPEN_SKILLS);
    }

    public void ToggleClan()
    {
        InputManager.Instance.InjectButton(InputManager.Button.OPEN_CLAN);
    }

    public void ToggleWorldMap()
    {
        InputManager.Instance.InjectButton(InputManager.Button.OPEN_WORLDMAP);
    }

    public void ToggleControls()
    {
        InputManager.Instance.InjectButton(InputManager.Button.OPEN_CONTROLS);
    }

    public void ToggleAudio()
    {
        InputManager.Instance.InjectButton(InputManager.Button.OPEN_AUDIO);
    }

    public void ToggleEventSchedule()
    {
        InputManager.Instance.InjectButton(InputManager.Button.OPEN_EVENTSCHEDULE);
    }

    public void ToggleOpportunity()
    {
        InputManager.Instance.InjectButton(InputManager.Button.OPEN_OPPORTUNITY);
    }

    public void ToggleRespect()
    {
        InputManager.Instance.InjectButton(InputManager.Button.OPEN_RESPECT);
    }

    public void ToggleJudgement()
    {
        InputManager.Instance.InjectButton(InputManager.Button.OPEN_JUDGEMENT);
    }

    // Immediately disconnect from the current server
    public void Logout()
    {
        // Disconnects at once, with no confirmation step.
        Session.Instance.Disconnect();
    }

    // Accept the invitation to join a clan
    public void AcceptInvite(int clanId)
    {
        // The clan id comes from the caller and goes unchanged to the in-game state, along with
        // the game instance.
        InGameState.Instance.SendClanAcceptInvite(Game.Instance, clanId);
    }

    // Decline the invitation to join a clan
    public void DeclineInvite(int clanId)
    {
        InGameState.Instance.SendClanRejectInvite(Game.Instance, clanId);
    }

    //track opportunitie for window tracking
    public void OpportunityTrack(string id)
    {
        // Returns quietly when no opportunities manager exists yet, so UI wiring can call this
        // before the manager is created.
        if (OpportunitiesManager.Instance == null) return;
        OpportunitiesManager.Instance.Track(id);
    }

    //untrack opportunitie for window tracking
    public void OpportunityUnTrack(string id)
    {
        if (OpportunitiesManager.Instance == null) return;
        OpportunitiesManager.Instance.UnTrack(id);
    }
}
