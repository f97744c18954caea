/*
 * Per-row handlers for the clan member list. Each one sends a clan command for the stored Member's
 * id through InGameState. It then calls SendMessageUpwards("Request"), which reaches Request
 * methods on this object and its parents. Leadership transfer and kick first ask in a yes/no popup
 * and send only on yes; the no answer does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TalGameCommon.Data.Clan;
using TalGameCommon.Utils;
using PrilaRia;

public class UnityUIClanMemberListItem : MonoBehaviour
{
    public TextMeshProUGUI ClanMemberName;
    public TextMeshProUGUI ClanMemberOnline;
    public TextMeshProUGUI ClanMemberVotes;
    public Button ButtonVote;
    public GameObject LabelVote;
    public Button ButtonKick;
    public Button ButtonLeader;
    public Image ButtonToggleInvite;
    public TextMeshProUGUI TextToggleInvite;
    public GameObject ButtonTransferLeadership;
    public TextMeshProUGUI TextToggleManagement;
    public Image ButtonToggleManagement;
    public GameObject SpecialPanel;

    /// <summary>
    /// Assigned by UnityUIClanMemberList.SetContent; every handler reads its Id.
    /// </summary>
    public ClanInfo.MemberInfo Member;

    public Image[] Backgrounds;


    public void VoteForLeader()
    {
        InGameState.Instance.SendClanVoteForLeader(Game.Instance, Member.Id);
        // With Unity's default options, SendMessageUpwards logs an error when no receiver has a
        // Request method.
        gameObject.SendMessageUpwards("Request");
    }

    public void ToggleInvite()
    {
        // Sends the same toggle command as ToggleManageAccess, differing only in the right passed.
        InGameState.Instance.SendClanToggleRight(Game.Instance, Member.Id, Clan.ClanRight.Invite);
        gameObject.SendMessageUpwards("Request");
    }

    public void ToggleManageAccess()
    {
        InGameState.Instance.SendClanToggleRight(Game.Instance, Member.Id, Clan.ClanRight.Managment);
        gameObject.SendMessageUpwards("Request");
    }

    public void TransferLeadershipToMember()
    {
        UnityUIPopupYesNo.Instance.Open(
            "clan_leader",
            string.Format("{0}?", Tr._("INGAME_UI.LEADER")),
            string.Format(Tr._("INGAME_UI.TRANSFER_LEADERSHIP"), Member.Name), Tr._("INGAME_UI.YES"), Tr._("INGAME_UI.NO"),
            () =>
            {
                // Runs only from the popup's yes callback.
                InGameState.Instance.SendClanTransferLeadership(Game.Instance, Member.Id);
                gameObject.SendMessageUpwards("Request");
            },
            null);
    }

    public void Kick()
    {
        UnityUIPopupYesNo.Instance.Open(
            "clan_kick", 
            string.Format("{0}?", Tr._("INGAME_UI.KICK")), 
            string.Format(Tr._("INGAME_UI.KICK_FROM_CLAN"), Member.Name), Tr._("INGAME_UI.YES"), Tr._("INGAME_UI.NO"), 
            () =>
            {
                // Like leadership transfer, the kick is sent only after the player confirms.
                InGameState.Instance.SendClanKick(Game.Instance, Member.Id);
                gameObject.SendMessageUpwards("Request");
            },
            null);
    }
}
