/*
 * Drives the clan panel for the local player's character. Init starts a 60-second polling loop and
 * listens for "clan.invalidate"; each poll asks the server for the body's clan, stores the reply
 * in clanInfo, and fills the member table. Update calls Refresh every frame, and Refresh redraws
 * the headline only when the clan id changes or clanInfo goes between null and non-null. Clear
 * shows the state for having no clan: the create panel is visible and the member table is empty.
 * Leave, Disband, Create, Invite and SetMotd send clan operations and then reset or reload the
 * view.
 */
using System;
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon.Data;
using TalGameCommon.Data.Clan;
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using log4net;
using System.Linq;

public class UnityUIClan : MonoBehaviour
{
    public TextMeshProUGUI Headline;

    public TextMeshProUGUI TextClanLeaderName;

    public GameObject PanelLeave;

    public GameObject PanelCreate;

    public GameObject PanelInvite;

    public TextMeshProUGUI TextClanRights;

    public TextMeshProUGUI TextMotd;

    public InputField InputClan;

    public InputField InputCharacter;

    public Button ButtonDisband;

    public string ClanName;

    public string CharacterName;

    public UnityUIClanMemberList ClanMemberList;

    /// <summary>
    /// Last server reply for the current clan; null until a Request callback stores a payload.
    /// </summary>
    private ClanInfo clanInfo;

    /// <summary>
    /// Cached caret transform of InputClan, so its 4-unit downward shift in Update is applied once
    /// only.
    /// </summary>
    private Transform caretClanUI;

    private Transform caretCharacterUI;

    /// <summary>
    /// Whether clanInfo was non-null at the last redraw; Refresh compares against it to spot a
    /// reply that has just arrived.
    /// </summary>
    private bool isLastClanInfo;

    private static readonly ILog log = LogManager.GetLogger(typeof(UnityUIClan));

    /// <summary>
    /// False when no clan info or no rights list has been received, so every right-gated control
    /// stays hidden until data arrives.
    /// </summary>
    public bool HasRight(Clan.ClanRight right)
    {
        return this.clanInfo != null && this.clanInfo.Rights != null && this.clanInfo.Rights.Contains(right);
    }

    /// <summary>
    /// Must run before the panel is usable; it schedules Request every 60 seconds, starting 60
    /// seconds from now, and also fetches once right away.
    /// </summary>
    public void Init()
    {
        base.InvokeRepeating("Request", 60f, 60f);
        this.Request();
        this.PanelLeave.SetActive(false);
        this.PanelCreate.SetActive(false);
        this.PanelInvite.SetActive(false);
        UKMessenger.AddListener("clan.invalidate", base.gameObject, delegate()
        {
            this.Request();
        });
    }

    /// <summary>
    /// Does nothing while the local body is missing or this object is inactive in the hierarchy, so
    /// polls made while the panel is hidden are skipped.
    /// </summary>
    private void Request()
    {
        if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance != null && UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() != null && base.gameObject.activeInHierarchy)
        {
            int clanId = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody().ClanId;
            // Clan id 0 means the body is in no clan, so the view is reset without a server call.
            if (clanId == 0)
            {
                this.Clear();
                return;
            }
            // Captured so the callback can use Unity's destroyed-object check; the reply may
            // arrive after this component is gone.
            GameObject self = base.gameObject;
            InGameState.Instance.DeferredSendClanGet(UKUnitySingletonManuallyCreated<Game>.Instance, clanId).Done(delegate(ExitGames.Client.Photon.OperationResponse response)
            {
                try
                {
                    if (!(self == null))
                    {
                        this.clanInfo = response.Payload<ClanInfo>();
                        if (this.clanInfo != null && this.clanInfo.Members != null)
                        {
                            // The inner sort is by votes and the outer by online state; LINQ
                            // ordering is stable, so online members come first and each group
                            // stays in vote order. Example: A offline with 5 votes, B online with
                            // 2, C online with 7 gives C, B, A.
                            this.clanInfo.Members = (from it in (from it in this.clanInfo.Members
                            orderby it.Votes descending
                            select it) orderby it.IsOnline descending
                            select it).ToList<ClanInfo.MemberInfo>();
                            List<UnityUIClanMemberList.Entry> list = new List<UnityUIClanMemberList.Entry>();
                            foreach (ClanInfo.MemberInfo memberInfo in this.clanInfo.Members)
                            {
                                // Caches each member's display name under its entity id before the
                                // rows are built.
                                DataServiceEntityName.SetName(memberInfo.EntityId, memberInfo.Name);
                                list.Add(new UnityUIClanMemberList.Entry
                                {
                                    Member = memberInfo,
                                    Name = memberInfo.Name,
                                    Votes = memberInfo.Votes,
                                    IsOnline = memberInfo.IsOnline,
                                    IsLeader = (this.clanInfo.LeaderUniqueId == memberInfo.Id),
                                    IsRecruiter = (this.clanInfo.RecruiterUids != null && this.clanInfo.RecruiterUids.Contains(memberInfo.Id)),
                                    IsManager = (this.clanInfo.ManagerUids != null && this.clanInfo.ManagerUids.Contains(memberInfo.Id)),
                                    HasVote = (this.clanInfo.VotedForMemberUniqueId != memberInfo.Id),
                                    HasKick = (this.HasRight(Clan.ClanRight.Accept_Member_Requests) && this.clanInfo.SelfUniqueId != memberInfo.Id),
                                    HasAppointRecruiter = this.HasRight(Clan.ClanRight.Can_Appoint_Or_Remove_Recruiters),
                                    HasTransferLeadership = (this.HasRight(Clan.ClanRight.Can_Promote_A_Member_To_Leadership) && this.clanInfo.SelfUniqueId != memberInfo.Id),
                                    HasAppointManager = this.HasRight(Clan.ClanRight.Can_Appoint_Or_Remove_Right_Manager),
                                    EntityId = memberInfo.EntityId,
                                    ServerId = memberInfo.ServerId
                                });
                            }
                            if (this.ClanMemberList != null)
                            {
                                this.ClanMemberList.List.Set = list;
                            }
                            this.PanelInvite.gameObject.SetActive(this.HasRight(Clan.ClanRight.Can_Invite_Members));
                            this.ButtonDisband.gameObject.SetActive(this.HasRight(Clan.ClanRight.Can_Dissolve_Clan));
                            UnityUIHelper.SetText(this.TextMotd, this.clanInfo.MessageOfTheDay);
                        }
                        // Runs even when the payload had no members, so the headline still picks
                        // up the new clanInfo.
                        this.Refresh();
                    }
                }
                catch (Exception ex)
                {
                    if (log.IsErrorEnabled)
                    {
                        log.Error("cant get clan info", ex);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Refresh runs every frame, but it is cheap because it returns early unless the clan id or the
    /// clanInfo presence has changed.
    /// </summary>
    private void Update()
    {
        this.Refresh();
        if (this.PanelCreate.activeSelf && !this.caretClanUI)
        {
            // The caret child is looked up by name only while the panel is active and no caret is
            // cached yet.
            this.caretClanUI = this.InputClan.transform.Find("InputField Input Caret");
            if (this.caretClanUI)
            {
                this.caretClanUI.transform.position -= new Vector3(0f, 4f, 0f);
            }
        }
        if (this.PanelInvite.activeSelf && !this.caretCharacterUI)
        {
            this.caretCharacterUI = this.InputCharacter.transform.Find("InputField Input Caret");
            if (this.caretCharacterUI)
            {
                this.caretCharacterUI.transform.position -= new Vector3(0f, 4f, 0f);
            }
        }
    }

    /// <summary>
    /// lastClanId starts at -1, which never matches a real id, so the first call with a body always
    /// redraws.
    /// </summary>
    private void Refresh()
    {
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance != null && UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() != null)
        {
            int clanId = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody().ClanId;
            if (this.lastClanId != clanId || this.isLastClanInfo != (this.clanInfo != null))
            {
                this.lastClanId = clanId;
                this.isLastClanInfo = (this.clanInfo != null);
                if (clanId == 0)
                {
                    this.Clear();
                    return;
                }
                if (this.clanInfo != null)
                {
                    this.Headline.text = string.Format("{0}: {1} ({2}: {3})", new object[]
                    {
                        Tr._("INGAME_UI.CLAN", new object[0]),
                        this.clanInfo.Name,
                        Tr._("INGAME_UI.MEMBERS", new object[0]),
                        this.clanInfo.MemberCount
                    });
                    this.TextClanLeaderName.text = string.Format("{0}: {1}", Tr._("INGAME_UI.CLAN_LEADER", new object[0]), this.clanInfo.GetLeaderName());
                    // Rights are shown as their enum names joined by spaces; a null list gives
                    // empty text.
                    this.TextClanRights.text = ((this.clanInfo.Rights == null) ? "" : string.Join(" ", (from it in this.clanInfo.Rights
                    select it.ToString()).ToArray<string>()));
                }
                else
                {
                    // With an id but no reply yet, only the numeric clan id is shown.
                    this.Headline.text = string.Format("{0}: {1}", Tr._("INGAME_UI.ID", new object[0]), clanId);
                    this.TextClanLeaderName.text = "";
                    this.TextClanRights.text = "";
                }
                this.PanelCreate.SetActive(false);
                this.PanelLeave.SetActive(true);
            }
        }
    }

    public void Leave()
    {
        // The server request and the local reset run only after the yes/no popup is confirmed.
        UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance.Open("clan_leave", string.Format("{0}?", Tr._("INGAME_UI.LEAVE", new object[0])), Tr._("INGAME_UI.LEAVE_CLAN_QUESTION", new object[0]), Tr._("INGAME_UI.YES", new object[0]), Tr._("INGAME_UI.NO", new object[0]), delegate()
        {
            InGameState.Instance.SendClanLeave(UKUnitySingletonManuallyCreated<Game>.Instance);
            this.Clear();
        }, null);
    }

    public void Disband()
    {
        UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance.Open("clan_disband", string.Format("{0}?", Tr._("INGAME_UI.DISBAND", new object[0])), Tr._("INGAME_UI.DISBAND_CLAN_QUESTION", new object[0]), Tr._("INGAME_UI.YES_DESTROY_EVERYTHING", new object[0]), Tr._("INGAME_UI.NO", new object[0]), delegate()
        {
            InGameState.Instance.SendClanDisband(UKUnitySingletonManuallyCreated<Game>.Instance);
            this.Clear();
        }, null);
    }

    /// <summary>
    /// Sends the ClanName field as it is at call time, then asks for the clan again right away.
    /// </summary>
    public void Create()
    {
        InGameState.Instance.SendClanCreate(UKUnitySingletonManuallyCreated<Game>.Instance, this.ClanName);
        this.Request();
    }

    public void Invite()
    {
        InGameState.Instance.SendClanInvite(UKUnitySingletonManuallyCreated<Game>.Instance, this.CharacterName);
        this.Request();
    }

    /// <summary>
    /// The popup starts with the current message of the day. After submit, Request is called by
    /// name one second later, so renaming that method would break the reload.
    /// </summary>
    public void SetMotd()
    {
        UKUnitySingletonManuallyCreated<UnityUIPopupText>.Instance.Open("clan-motd", Tr._("INGAME_UI.CLAN_MOTD_POPUP_TITLE", new object[0]), Tr._("INGAME_UI.CLAN_MOTD_POPUP_TEXT", new object[0]), delegate(string t)
        {
            InGameState.Instance.SendClanSetMotd(UKUnitySingletonManuallyCreated<Game>.Instance, t);
            base.Invoke("Request", 1f);
        }, null, this.clanInfo.MessageOfTheDay);
    }

    /// <summary>
    /// Resets the UI only; lastClanId and clanInfo are left as they are.
    /// </summary>
    public void Clear()
    {
        this.PanelCreate.SetActive(true);
        this.PanelLeave.SetActive(false);
        this.PanelInvite.SetActive(false);
        this.Headline.text = Tr._("INGAME_UI.NOT_MEMBER_OF_A_CLAN", new object[0]);
        this.TextClanLeaderName.text = "";
        this.TextClanRights.text = "";
        this.InputClan.text = "";
        this.InputCharacter.text = "";
        if (this.ClanMemberList != null)
        {
            this.ClanMemberList.List.Set = new List<UnityUIClanMemberList.Entry>();
        }
    }

    /// <summary>
    /// -1 is a sentinel value that Refresh uses to force its first redraw.
    /// </summary>
    private int lastClanId = -1;
}
