/*
 * Edits the local player's clan finder entry in a form and saves it back. InitDetails fills the
 * prime-time dropdowns with hours 0 to 24 plus a trailing "Select..." placeholder. It fills the
 * fields from the entry, or from placeholders when the clan is not yet registered, and attaches
 * Cancel and Save listeners that close the parent window. Save runs GetValidationError first. Only
 * a null result lets RefreshCustomData copy the form into the stored entry, converting local hours
 * back. ClanSetMy then sends the entry, and the recruiting list is refreshed when that call
 * completes.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using TalGameCommon.Utils;
using TalGameCommon.Data.Clan;
using TalGame.Common.Api;

public class UnityUIClanDetailsEdit : MonoBehaviour
{
    /// <summary>
    /// Serializable so each language code and its toggle can be paired in the inspector.
    /// </summary>
    [Serializable]
    public struct LangToggle
    {
        public string Name;
        public Toggle Check;
    }

    public TextMeshProUGUI Name;
    public TextMeshProUGUI Server;
    public TextMeshProUGUI Character;
    public LangToggle[] Language;
    public Dropdown PrimeTimeFrom;
    public Dropdown PrimeTimeTo;
    public Dropdown Recruiting;
    public InputField Website;
    public InputField Forum;
    public InputField VoiceChat;
    public InputField About;

    public TextMeshProUGUI Warning;

    public Button Cancel;
    public Button Save;

    /// <summary>
    /// Refreshed through RefreshList after a successful save.
    /// </summary>
    private UnityUIClanRecruiting clanRecruiting;
    /// <summary>
    /// RefreshCustomData overwrites its fields from the form, and the Save listener sends it.
    /// </summary>
    private ApiFinderSync.ClanEntry customData;

    public void InitDetails(UnityUIClanRecruiting clan, ApiFinderSync.ClanEntry data, bool isRegistered)
    {
        clanRecruiting = clan;
        customData = data;

        PrimeTimeFrom.ClearOptions();
        PrimeTimeTo.ClearOptions();
        var datas = new List<string>();
        // i <= 24 yields 25 hour options, 0:00 through 24:00, where the index equals the hour. The
        // placeholder added next therefore lands at index 25, the last option.
        for (int i = 0; i <= 24; i++)
        {
            datas.Add(string.Format("{0}:00", i));
        }
        datas.Add(Tr._("Select..."));
        PrimeTimeFrom.AddOptions(datas);
        PrimeTimeTo.AddOptions(datas);

        // Stays "-" when unregistered and the player's clan cannot be looked up.
        string clanName = "-";
        if (isRegistered)
        {
            clanName = data.Name;
        }
        else
        {
            TalGameCommon.Data.Body body = LocalControlled.Instance.GetBody();
            if (DataServiceClans.Instance != null && body != null && body.ClanId > 0)
            {
                TalGameCommon.Data.Clan.ClanInfo ci = DataServiceClans.Instance.GetClan(body.ClanId);
                if (ci != null)
                {
                    clanName = ci.Name;
                }
            }
        }

        int utcOffsetInHours = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
        UnityUIHelper.SetText(Name, clanName);
        if (isRegistered)
        {
            UnityUIHelper.SetText(Server, DataServiceServers.Instance.GetServerNameByAppId(data.MainServerId));
        }
        else
        {
            UnityUIHelper.SetText(Server, "-");
        }

        UnityUIHelper.SetTextFormat(Character, isRegistered ? string.Format("{0}", data.NumberOfActiveChars) : "-");
        // A registered entry is converted to local time with the same wrap as the detail view,
        // which can only produce indices 0..23. Otherwise the last option, the placeholder, is
        // selected, so validation demands a choice.
        PrimeTimeFrom.value = (isRegistered ? (data.PrimeTimeStart + utcOffsetInHours + 24) % 24 : PrimeTimeFrom.options.Count - 1);
        PrimeTimeTo.value = (isRegistered ? (data.PrimeTimeEnd + utcOffsetInHours + 24) % 24 : PrimeTimeTo.options.Count - 1);
        UnityUIHelper.SetText(Website, data.Homepage);
        UnityUIHelper.SetText(Forum, data.Forum);
        UnityUIHelper.SetText(VoiceChat, data.VoiceChat);
        UnityUIHelper.SetText(About, data.About);

        if (isRegistered)
        {
            // Toggles whose names appear in the stored comma list are switched on; this code never
            // switches any toggle off.
            string[] l = data.Languages.Split(',');
            if (l.Length > 0 && Language.Length > 0)
            {
                foreach (LangToggle lt in Language)
                {
                    foreach (string name in l)
                    {
                        if (lt.Name == name)
                        {
                            lt.Check.isOn = true;
                            break;
                        }
                    }
                }
            }
        }

        UnityUIHelper.SetText(Warning, "");

        // The dropdown index is used directly as the join mode, and RefreshCustomData writes it
        // back the same way.
        Recruiting.value = data.JoinMode;

        UnityUIWindow window = GetComponentInParent<UnityUIWindow>();
        if (window != null)
        {
            // Both listeners are registered only when a parent UnityUIWindow exists; without one,
            // Cancel and Save trigger nothing from this method.
            Cancel.onClick.AddListener(
                () =>
                {
                    if (window != null)
                    {
                        window.Close();
                    }
                });


            Save.onClick.AddListener(() =>
                {
                    string validationError = GetValidationError();
                    if (String.IsNullOrEmpty(validationError))
                    {
                        // The window closes right after ClanSetMy starts, without waiting for it.
                        // The list refresh happens later in the Done callback.
                        RefreshCustomData();
                        DataServiceFinder.ClanSetMy(customData).Done(() =>
                        {
                            clanRecruiting.RefreshList();
                        });
                        if (window != null)
                        {
                            window.Close();
                        }
                    }
                    else
                    {
                        // On failure the window stays open and shows the first failing message.
                        UnityUIHelper.SetText(Warning, validationError);
                    }
                });
        }
    }

    /// <summary>
    /// Checks run in a fixed order and return the first failure's message: not in a clan, missing
    /// start, missing end, equal start and end, then no language. A null result means the form is
    /// valid.
    /// </summary>
    public string GetValidationError()
    {
        TalGameCommon.Data.Body body = LocalControlled.Instance.GetBody();

        // show error if not in a clan
        if (body == null || body.ClanId == 0)
        {
            return Tr._("You are not in a clan.");
        }

        // show error if no prime time
        if (PrimeTimeFrom.value == PrimeTimeFrom.options.Count - 1)
        {
            return Tr._("Please select a prime time start.");
        }
        if (PrimeTimeTo.value == PrimeTimeTo.options.Count - 1)
        {
            return Tr._("Please select a prime time end.");
        }
        // 0:00 and 24:00 are different indices (0 and 24), so that pair passes this check.
        if (PrimeTimeFrom.value == PrimeTimeTo.value)
        {
            return Tr._("Please select a valid prime time range.");
        }

        // show error if no flag selected
        bool isLangActive = false;
        foreach (LangToggle lt in Language)
        {
            if (lt.Check.isOn)
            {
                isLangActive = true;
                break;
            }
        }
        if (!isLangActive)
        {
            return Tr._("Please select a language.");
        }

        return null;
    }

    /// <summary>
    /// Subtracting the local offset reverses the conversion in InitDetails. With offset +2, 1:00
    /// stores (1 - 2 + 24) % 24 = 23, while both 0:00 and 24:00 store 22.
    /// </summary>
    public void RefreshCustomData()
    {
        int utcOffsetInHours = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
        customData.PrimeTimeStart = (PrimeTimeFrom.value - utcOffsetInHours + 24) % 24;
        customData.PrimeTimeEnd = (PrimeTimeTo.value - utcOffsetInHours + 24) % 24;
        customData.JoinMode = Recruiting.value;
        customData.Homepage = Website.text;
        customData.Forum = Forum.text;
        customData.VoiceChat = VoiceChat.text;
        customData.About = About.text;
        // Every save marks the entry as listed.
        customData.IsListed = true;

        List<string> langList = new List<string>();

        foreach (LangToggle lt in Language)
        {
            if (lt.Check.isOn)
            {
                langList.Add(lt.Name);
            }
        }

        // Selected names are joined in Language array order with plain commas, e.g. "en,de", which
        // is the form InitDetails splits.
        customData.Languages = string.Join(",", langList.ToArray());
    }
}
