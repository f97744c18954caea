/*
 * Fills a read-only clan detail panel from one finder clan entry and wires up its link buttons and
 * whisper action. InitDetails writes each text field and converts the stored prime-time hours into
 * local hours. It then rebuilds the three link-button listeners from the displayed text, passed
 * through CorrectLink, and shows only the flag objects whose names appear in the entry's language
 * list. WhisperLeader reads the entry kept by InitDetails, so InitDetails must run first.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using TalGameCommon.Utils;
using TalGameCommon.Data.Clan;
using PrilaRia;
using TalGame.Common.Api;

public class UnityUIClanDetails : MonoBehaviour
{
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Server;
    public TextMeshProUGUI Character;
    public TextMeshProUGUI PrimeTime;
    public TextMeshProUGUI Recruiting;
    public TextMeshProUGUI Website;
    public TextMeshProUGUI Forum;
    public TextMeshProUGUI VoiceChat;

    public TextMeshProUGUI About;
    public Button ActionWebsite;
    public Button ActionForum;
    public Button ActionVoiceChat;

    public GameObject[] Flags;

    /// <summary>
    /// Set by InitDetails. WhisperLeader reads its name and clan id.
    /// </summary>
    private ApiFinderSync.ClanEntry customData;

    public void InitDetails(ApiFinderSync.ClanEntry data)
    {
        customData = data;

        // Only the whole-hour part of the offset is used, so a +5:30 zone contributes 5 and a
        // -3:30 zone contributes -3.
        int utcOffsetInHours = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;

        UnityUIHelper.SetText(Name, data.Name);
        UnityUIHelper.SetText(Server, DataServiceServers.Instance.GetServerNameByAppId(data.MainServerId));
        UnityUIHelper.SetText(Character, data.NumberOfActiveChars.ToString());
        // Adding 24 before the modulo keeps results in 0..23 when the offset is negative. For
        // example, start 2 with offset -5 gives (2 - 5 + 24) % 24 = 21.
        UnityUIHelper.SetTextFormat(PrimeTime, "{0}:00 to {1}:00", (data.PrimeTimeStart + utcOffsetInHours + 24) % 24, (data.PrimeTimeEnd + utcOffsetInHours + 24) % 24);
        // Any nonzero join mode is shown as recruiting.
        UnityUIHelper.SetText(Recruiting, data.JoinMode != 0 ? Tr._("INGAME_UI.YES") : Tr._("INGAME_UI.NO"));
        UnityUIHelper.SetText(Website, data.Homepage);
        UnityUIHelper.SetText(Forum, data.Forum);
        UnityUIHelper.SetText(VoiceChat, data.VoiceChat);
        UnityUIHelper.SetText(About, data.About);

        // Clearing first stops repeated InitDetails calls from stacking listeners that would still
        // open an earlier entry's links.
        ActionWebsite.onClick.RemoveAllListeners();
        ActionForum.onClick.RemoveAllListeners();
        ActionVoiceChat.onClick.RemoveAllListeners();

        // Links are read back from the label text rather than from the entry fields.
        string linkWebsite = CorrectLink(Website.text);
        string linkForum = CorrectLink(Forum.text);
        string linkVoiceChat = CorrectLink(VoiceChat.text);
        // An empty link leaves its button with no listener, so clicking it does nothing.
        if (!String.IsNullOrEmpty(linkWebsite))
        {
            ActionWebsite.onClick.AddListener(() => Application.OpenURL(linkWebsite));
        }
        if (!String.IsNullOrEmpty(linkForum))
        {
            ActionForum.onClick.AddListener(() => Application.OpenURL(linkForum));
        }
        if (!String.IsNullOrEmpty(linkVoiceChat))
        {
            ActionVoiceChat.onClick.AddListener(() => Application.OpenURL(linkVoiceChat));
        }

        // show icons for all langauges
        string[] languages = !String.IsNullOrEmpty(data.Languages) ? data.Languages.Trim().Split(',') : null;
        // Flags are matched by GameObject name with an exact, case-sensitive comparison. Trim only
        // strips the ends of the whole string, so in "en, de" the second entry keeps its leading
        // space and matches no flag named "de".
        foreach (GameObject go in Flags)
        {
            bool isActive = false;
            if (languages != null)
            {
                foreach (string language in languages)
                {
                    if (go.name == language)
                    {
                        isActive = true;
                        break;
                    }
                }
            }
            // A flag with no match, or any flag when the entry has no language list, is
            // deactivated, which also hides flags left on by a previous entry.
            go.SetActive(isActive);
        }
    }

    public void WhisperLeader()
    {
        // Nothing happens when the popup singleton is not present.
        if (UnityUIPopupText.Instance != null)
        {
            UnityUIPopupText.Instance.Open("whisper_clan", Tr._("Whisper Leader / Recruiter"), string.Format(Tr._("Send a message directly to the leader and all recruiters of the clan \"{0}\"."), customData.Name), inputValue =>
            {
                // The typed text is sent with the clan id of the stored entry.
                InGameState.Instance.SendFinderClanWhisper(Game.Instance, customData.ClanId, inputValue);
            }, null, "");
        }
    }

    public string CorrectLink(string link)
    {
        if (string.IsNullOrEmpty(link))
        {
            return null;
        }

        if (!link.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !link.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return string.Format("http://{0}", link);
        }
        return link;
    }
}
