/*
 * Keeps the local player's clan friend and enemy lists and shows each in its own table. OnRestart
 * loads the clan, then fetches every allied clan by id to get its name, and sets loaded once the
 * list is complete. Adding goes through a server name query, and removing goes through list-item
 * buttons; each change updates the alliances list, redraws both tables and sends the full friend
 * and enemy id lists back. The same reload runs at Start, on "clan.invalidate" and, with backoff,
 * after a failed add.
 */
using System;
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon.Data;
using TalGameCommon.Data.Clan;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class UnityUIClanAlliance : MonoBehaviour
{
    public InputField InputClanName;

    /// <summary>
    /// Returns 0 when no local body exists, and OnRestart treats 0 as having no clan.
    /// </summary>
    public int ClanId
    {
        get
        {
            if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance != null && UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() != null)
            {
                return UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody().ClanId;
            }
            return 0;
        }
    }

    private void Start()
    {
        UKMessenger.AddListener("clan.invalidate", base.gameObject, new UKCallback(this.OnRestart));
        this.OnRestart();
    }

    private void OnRestart()
    {
        // Cleared first so Save sends nothing while a reload is in progress.
        this.loaded = false;
        if (this.ClanId > 0)
        {
            UKUnitySingletonManuallyCreated<DataServiceClans>.Instance.PromGetClan(this.ClanId).Done(delegate(ClanInfo clanInfo)
            {
                List<int> list = new List<int>();
                if (clanInfo.AllianceFriendClanIds != null)
                {
                    list.AddRange(clanInfo.AllianceFriendClanIds);
                }
                if (clanInfo.AllianceEnemyClanIds != null)
                {
                    list.AddRange(clanInfo.AllianceEnemyClanIds);
                }
                // Fetches all friend and enemy clans together, keyed by id; an id missing from the
                // result is shown as "???".
                Promises.Deferred.Map<int, ClanInfo>(list, (int it) => UKUnitySingletonManuallyCreated<DataServiceClans>.Instance.PromGetClan(it)).Done(delegate(Dictionary<int, ClanInfo> idNameMap)
                {
                    this.alliances.Clear();
                    if (clanInfo.AllianceFriendClanIds != null)
                    {
                        this.alliances.AddRange(from it in clanInfo.AllianceFriendClanIds
                        select new UnityUIClanAlliance.Entry
                        {
                            ClanId = it,
                            IsFriend = true,
                            Name = (idNameMap.ContainsKey(it) ? idNameMap[it].Name : "???")
                        });
                    }
                    if (clanInfo.AllianceEnemyClanIds != null)
                    {
                        this.alliances.AddRange(from it in clanInfo.AllianceEnemyClanIds
                        select new UnityUIClanAlliance.Entry
                        {
                            ClanId = it,
                            IsFriend = false,
                            Name = (idNameMap.ContainsKey(it) ? idNameMap[it].Name : "???")
                        });
                    }
                    this.loaded = true;
                    this.Refresh();
                });
            });
        }
        else
        {
            this.alliances.Clear();
            this.loaded = true;
            this.Refresh();
        }
    }

    public void AddAsFriend()
    {
        this.AddAs(true);
    }

    public void AddAsEnemy()
    {
        this.AddAs(false);
    }

    /// <summary>
    /// The typed name is trimmed and resolved by the server; only a reply that is a clan with a
    /// positive id is accepted.
    /// </summary>
    private void AddAs(bool isFriend)
    {
        string string2 = this.InputClanName.text.Trim();
        InGameState.Instance.DeferredSendNameQuery(UKUnitySingletonManuallyCreated<Game>.Instance, string2).Done(delegate(ExitGames.Client.Photon.OperationResponse response)
        {
            NameQuery nameQuery = response.Payload<NameQuery>();
            if (nameQuery.IsClan && nameQuery.ClanId > 0)
            {
                int clanId = nameQuery.ClanId;
                // Any existing entry for this clan is removed first, so a clan appears once and
                // adding it to the other list moves it over.
                this.alliances.RemoveAll((UnityUIClanAlliance.Entry it) => it.ClanId == clanId);
                this.alliances.Add(new UnityUIClanAlliance.Entry
                {
                    ClanId = clanId,
                    Name = nameQuery.Name,
                    IsFriend = isFriend
                });
                this.Refresh();
                this.Save();
                return;
            }
            this.ErrorOnAdd();
        }).Fail(delegate
        {
            this.ErrorOnAdd();
        });
    }

    /// <summary>
    /// Until a load completes, the local list may not match the clan's alliances, so nothing is
    /// sent.
    /// </summary>
    private void Save()
    {
        if (!this.loaded)
        {
            return;
        }
        ClanAlliance clanAlliance = new ClanAlliance
        {
            Id = this.ClanId,
            AllianceEnemyClanIds = this.alliances.Where((UnityUIClanAlliance.Entry it) => it.IsEnemy).Select((UnityUIClanAlliance.Entry it) => it.ClanId).ToList<int>(),
            AllianceFriendClanIds = this.alliances.Where((UnityUIClanAlliance.Entry it) => it.IsFriend).Select((UnityUIClanAlliance.Entry it) => it.ClanId).ToList<int>()
        };
        InGameState.Instance.SendClanSetAlliances(UKUnitySingletonManuallyCreated<Game>.Instance, clanAlliance);
    }

    private void Refresh()
    {
        this.ListFriends.List.Set = (from it in this.alliances
        where it.IsFriend
        select it).ToList<UnityUIClanAlliance.Entry>();
        this.ListEnemy.List.Set = (from it in this.alliances
        where it.IsEnemy
        select it).ToList<UnityUIClanAlliance.Entry>();
    }

    /// <summary>
    /// Schedules a reload by method name with a backoff delay based on ErrorCount, which then grows
    /// for the next failure.
    /// </summary>
    private void ErrorOnAdd()
    {
        Debug.LogError("failed to save alliance info");
        base.Invoke("OnRestart", (float)TimeUtils.BackoffTime(this.ErrorCount, 8, 1));
        this.ErrorCount++;
    }

    /// <summary>
    /// Removes every entry with this id from both lists, then redraws and saves.
    /// </summary>
    public void RemoveClanId(int clanId)
    {
        this.alliances.RemoveAll((UnityUIClanAlliance.Entry it) => it.ClanId == clanId);
        this.Refresh();
        this.Save();
    }

    public UnityUIClanAllianceList ListFriends;

    public UnityUIClanAllianceList ListEnemy;

    private int ErrorCount;

    private bool loaded;

    private List<UnityUIClanAlliance.Entry> alliances = new List<UnityUIClanAlliance.Entry>();

    /// <summary>
    /// A value type, so default Equals compares ClanId, Name and IsFriend field by field; the table
    /// uses this to tell whether a row changed.
    /// </summary>
    public struct Entry
    {
        public bool IsEnemy
        {
            get
            {
                return !this.IsFriend;
            }
        }

        public int ClanId;

        public string Name;

        public bool IsFriend;
    }
}

public class UnityUIClanAllianceList : UnityUITable<UnityUIClanAlliance.Entry>
{
    protected override bool IsContentEntryEqual(UnityUIClanAlliance.Entry a, UnityUIClanAlliance.Entry b)
    {
        return a.Equals(b);
    }

    /// <summary>
    /// Even rows are fully opaque and odd rows use alpha 0.667, giving alternating row shading.
    /// </summary>
    protected override void SetContent(int idx, UnityUIClanAlliance.Entry entry, GameObject contentEntry)
    {
        UnityUIClanAllianceListItem component = contentEntry.GetComponent<UnityUIClanAllianceListItem>();
        component.SetEntry(entry);
        foreach (Image image in component.Backgrounds)
        {
            image.color = ((idx % 2 == 0) ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 1f, 1f, 0.667f));
        }
    }
}
