/*
 * Drives the clan access-rights panel. Once the local body exists and belongs to a clan, it sets
 * the sort function of the allow and deny lists and fetches the clan's info. The invite and
 * command panels are shown only if that info grants the Invite right. By-name and everyone access
 * changes become item-context commands on the access-control item of the chosen list.
 */
using System.Collections;
using System.Linq;
using ExitGames.Client.Photon;
using PrilaRia;
using TalGameCommon.Data;
using TalGameCommon.Data.Clan;
using TalGameCommon.Data.Item;
using TalGameCommon.Utils;
using UnityEngine;

public class UnityUIAccessRights : MonoBehaviour
{
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(UnityUIAccessRights));

    private ClanInfo clanInfo;

    public UnityUIItemList AllowList;
    
    public UnityUIItemList DenyList;

    public GameObject InvitePanel;
    public GameObject CommandPanel;
    
    private IEnumerator Start()
    {
        // Waits frame by frame, first for the local controller and then for its body, since ClanId
        // is read from the body.
        while (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null)
            yield return null;
        while (UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null)
            yield return null;

        // if there is no clan
        var clanId = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody().ClanId;
        // Returning here leaves both lists without an OrderFunction and never calls Refresh, so
        // the panels keep their authored active state.
        if (clanId == 0)
            yield break;
        
        // Builds sort keys: everyone entries get "a-", character entries get "c-<creator>", and
        // all other entries, such as clan ones, get "b-<creator>". For example, a clan entry
        // created by X gets "b-X" and a character entry gets "c-X".
        UnityUIItemContainer.ItemOrder order = (it, def) =>
        {
            if (def.Provides == "access-allow-everyone" ||
                def.Provides == "access-deny-everyone")
                return "a-";
            
            if (def.Provides == "access-allow-character" ||
                def.Provides == "access-deny-character")
                return string.Format("c-{0}", it.NameCreator);
            
            return string.Format("b-{0}", it.NameCreator);
        };
        
        this.AllowList.OrderFunction = order;
        this.DenyList.OrderFunction = order;
        
        var go = gameObject;
        // clanInfo is still null here, so this first Refresh hides both panels until the reply
        // arrives.
        Refresh();
        
        InGameState.Instance.DeferredSendClanGet(UKUnitySingletonManuallyCreated<Game>.Instance, clanId)
            .Done(response =>
            {
                try
                {
                    // go was captured before the request; a destroyed GameObject compares equal to
                    // null in Unity, so a late reply returns without touching this component.
                    if (go == null)
                        return;
                    
                    this.clanInfo = response.Payload<ClanInfo>();
                }
                catch (System.Exception ex)
                {
                    // On a failed request or payload read, clanInfo is cleared, so HasPermission
                    // returns false and both panels stay hidden. The lists are still refreshed.
                    this.clanInfo = null;
                    if (log.IsErrorEnabled)
                        log.Error("cant get clan info", ex);
                }
                
                if (this.AllowList != null)
                    AllowList.TriggerRefresh();
                if (this.DenyList != null)
                    DenyList.TriggerRefresh();
                this.Refresh();
            });
    }

    private void Refresh()
    {
        this.InvitePanel.SetActive(this.HasPermission(Clan.ClanRight.Invite));
        // Both panels are gated on the same Invite right.
        this.CommandPanel.SetActive(this.HasPermission(Clan.ClanRight.Invite));
    }

    /// <summary>
    /// Returns false until clan info has arrived, and also when it carries no rights list.
    /// </summary>
    public bool HasPermission(Clan.ClanRight permission)
    {
        return this.clanInfo != null && 
               this.clanInfo.Rights != null &&
               this.clanInfo.Rights.Contains(permission);
    }

    /// <summary>
    /// Resolves the name on the server, then adds it to the allow list or deny list through that
    /// list's access-control item. The command is "&lt;allow|deny&gt;-character-add" or
    /// "&lt;allow|deny&gt;-clan-add" with the name as argument, so allow=false for a player-only
    /// name sends "deny-character-add".
    /// </summary>
    public void ChangeAccessByName(string name, bool allow = false)
    {
        InGameState.Instance.DeferredSendNameQuery(UKUnitySingletonManuallyCreated<Game>.Instance, name)
            .Done(response =>
            {
                var nameQuery = response.Payload<NameQuery>();

                var container = allow ? this.AllowList : this.DenyList;
                string access = allow ? "allow" : "deny";

                // find control item
                var itemTuple = UKUnitySingletonManuallyCreated<ItemContainerManager>.Instance.EnumItemsWithDefinitionsOfContainer(container.ItemContainerId).FirstOrDefault(it => it.b.Provides == "access-control");
                // When no item matches, FirstOrDefault returns the default element, which this
                // check treats as having no control item, and nothing is sent.
                if (itemTuple.a == null)
                {
                    return;
                }

                if (nameQuery.IsClan)
                {
                    if (nameQuery.IsPlayer)
                    {
                        // The name matches both a clan and a player, so the user chooses: the
                        // first callback (the Player button) sends the character command, and the
                        // second sends the clan command.
                        UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance.Open("access_allow",
                            Tr._("INGAME_UI.ALLOW_ACCESS"), Tr._("INGAME_UI.ALLOW_ACCESS_CLAN_OR_PLAYER_QUESTION"),
                            Tr._("INGAME_UI.PLAYER"), Tr._("INGAME_UI.CLAN"),
                            () =>
                            {
                                PrilaRia.InGameState.Instance.SendItemContextCommand(UKUnitySingletonManuallyCreated<Game>.Instance, itemTuple.a.Id, container.ItemContainerId,
                                    string.Format("{0}-character-add", access), name);
                            },
                            () => {
                                PrilaRia.InGameState.Instance.SendItemContextCommand(UKUnitySingletonManuallyCreated<Game>.Instance, itemTuple.a.Id, container.ItemContainerId,
                                    string.Format("{0}-clan-add", access), name);
                            });
                    }
                    else
                    {
                        PrilaRia.InGameState.Instance.SendItemContextCommand(UKUnitySingletonManuallyCreated<Game>.Instance, itemTuple.a.Id, container.ItemContainerId,
                            string.Format("{0}-clan-add", access), name);
                    }
                } 
                else if (nameQuery.IsPlayer)
                {
                    PrilaRia.InGameState.Instance.SendItemContextCommand(UKUnitySingletonManuallyCreated<Game>.Instance, itemTuple.a.Id, container.ItemContainerId,
                        string.Format("{0}-character-add", access), name);
                }
                else
                {
                    // The name matched neither a player nor a clan, so only a translated popup
                    // message is broadcast.
                    UKMessenger.Broadcast("popup.show", Tr._("no_clan_or_player_name"));
                }
            });
    }

    /// <summary>
    /// Finds the access-control item of the chosen list and returns silently if there is none. When
    /// allow is true, it sends "allow-everyone" without an argument to that item in AllowList.
    /// </summary>
    public void ChangeAccessAll(bool allow = false)
    {
        var container = allow ? this.AllowList : this.DenyList;

        // find control item
        var itemTupleList = UKUnitySingletonManuallyCreated<ItemContainerManager>.Instance.EnumItemsWithDefinitionsOfContainer(container.ItemContainerId).FirstOrDefault(it => it.b.Provides == "access-control");
        if (itemTupleList.a == null)
        {
            return;
        }

        if (allow)
        {
            PrilaRia.InGameState.Instance.SendItemContextCommand(UKUnitySingletonManuallyCreated<Game>.Instance, itemTupleList.a.Id, AllowList.ItemContainerId,
                "allow-everyone", null);
        }
    }
}
