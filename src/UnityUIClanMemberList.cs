/*
 * Renders clan members as rows of a table. Each Entry carries a member, its display values and the
 * viewer's permission flags. SetContent fills one row's UnityUIClanMemberListItem with a name
 * carrying a role suffix, the vote count and the online state. It also sets which action buttons
 * are visible, the toggle colors and the alternating row alpha. IsContentEntryEqual supplies value
 * equality to the base table.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TalGameCommon.Utils;
using TalGameCommon.Data.Clan;
using PrilaRia;

public class UnityUIClanMemberList : UnityUITable<UnityUIClanMemberList.Entry>
{
    /// <summary>
    /// As a struct with no Equals override, equality uses the default struct comparison over every
    /// field.
    /// </summary>
    public struct Entry
    {
        public ClanInfo.MemberInfo Member;
        public long Id;
        public string Name;

        public bool IsOnline;
        public int Votes;

        public bool IsLeader;
        public bool IsRecruiter;
        public bool IsManager;
        public bool HasVote;
        public bool HasKick;
        public bool HasAppointRecruiter;
        public bool HasTransferLeadership;
        public bool HasAppointManager;

        public int EntityId;
        public string ServerId;
    }

    public Color ColorOnline = Color.green;
    public Color ColorOffline = Color.red;
    public Color ColorEnabled = Color.white;
    public Color ColorDisabled = Color.black;
    public Color ColorActive = Color.green;

    protected override void SetContent(int idx, Entry entry, GameObject contentEntry)
    {
        UnityUIClanMemberListItem memberEntry = contentEntry.GetComponent<UnityUIClanMemberListItem>();

        // The row keeps the member so its button handlers know whom to act on.
        memberEntry.Member = entry.Member;

        string name = "???";
        // Leader takes precedence over every other role. Recruiter plus manager gets its combined
        // label before either single role is checked.
        if (entry.IsLeader)
        {
            name = string.Format("{0} ({1})", entry.Name, Tr._("INGAME_UI.LEADER"));
        }
        else if (entry.IsRecruiter && entry.IsManager)
        {
            name = string.Format("{0} ({1})", entry.Name, Tr._("INGAME_UI.RECRUITER_AND_MANAGER"));
        }
        else if (entry.IsRecruiter)
        {
            name = string.Format("{0} ({1})", entry.Name, Tr._("INGAME_UI.RECRUITER"));
        }
        else if (entry.IsManager)
        {
            name = string.Format("{0} ({1})", entry.Name, Tr._("INGAME_UI.MANAGER"));
        }
        else
        {
            name = entry.Name;
        }
        UnityUIHelper.SetText(memberEntry.ClanMemberName, name);
        // The leader's name and votes are tinted gold (1, 0.75, 0.25); everyone else is white.
        memberEntry.ClanMemberName.color = entry.IsLeader ? new Color(1f, 0.75f, 0.25f) : Color.white;

        UnityUIHelper.SetText(memberEntry.ClanMemberVotes, entry.Votes.ToString());
        memberEntry.ClanMemberVotes.color = entry.IsLeader ? new Color(1f, 0.75f, 0.25f) : Color.white;

        UnityUIHelper.SetText(memberEntry.ClanMemberOnline, entry.IsOnline ? Tr._("INGAME_UI.ONLINE") : Tr._("INGAME_UI.OFFLINE"));
        memberEntry.ClanMemberOnline.color = entry.IsOnline ? ColorOnline : ColorOffline;

        // conditional action buttons
        memberEntry.LabelVote.SetActive(!entry.HasVote);
        // The vote label appears exactly when the vote button is hidden, i.e. when HasVote is
        // false.
        memberEntry.ButtonVote.gameObject.SetActive(entry.HasVote);
        memberEntry.ButtonKick.gameObject.SetActive(entry.HasKick);

        // invite button
        memberEntry.ButtonToggleInvite.gameObject.SetActive(!entry.IsLeader && entry.HasAppointRecruiter);
        // The invite toggle shows only on non-leader rows with the appoint-recruiter right. A
        // current recruiter gets the disabled background with the active text color, marking the
        // right as on.
        memberEntry.ButtonToggleInvite.color = entry.IsRecruiter ? ColorDisabled : ColorEnabled;
        memberEntry.TextToggleInvite.color = entry.IsRecruiter ? ColorActive : ColorEnabled;

        // leader button
        memberEntry.ButtonTransferLeadership.SetActive(entry.HasTransferLeadership);

        // management button
        memberEntry.ButtonToggleManagement.gameObject.SetActive(entry.HasAppointManager);
        // Same on/off coloring as the invite toggle, driven by IsManager.
        memberEntry.ButtonToggleManagement.color = entry.IsManager ? ColorDisabled : ColorEnabled;
        memberEntry.TextToggleManagement.color = entry.IsManager ? ColorActive : ColorEnabled;

        // hide sidepanel if no button inside
        memberEntry.SpecialPanel.SetActive(entry.HasKick || entry.HasAppointManager);
        // alternate row backgrounds
        foreach (Image bg in memberEntry.Backgrounds)
        {
            // Even rows are opaque and odd rows use alpha 0.667, so row index 3 is translucent.
            bg.color = idx % 2 == 0 ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 1f, 1f, 0.667f);
        }
    }

    protected override bool IsContentEntryEqual(Entry a, Entry b)
    {
        // Delegates to the default struct Equals, so rows compare equal only when every field
        // matches.
        return a.Equals(b);
    }
}
