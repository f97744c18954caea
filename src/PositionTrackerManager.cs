/*
 * Tracks clan and party member positions received as messenger notifications and mirrors them to
 * map markers through create, update and destroy broadcasts. Entries are keyed by EntityId: a
 * known entity is updated, a new one appended, and RemoveOld drops entries not updated within the
 * timeout once per second. A coroutine checks the local player's clan id each second and, when it
 * changes, requests the clan info and caches member names in DataServiceEntityName, which
 * CreateMapMarker reads for the marker text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using log4net;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using UKEventMask = System.Collections.Generic.List<UKMessenger.BroadcastMessage>;
using UnityEngine.UI;
using TalGameCommon.Data.Clan;
using PrilaRia;
using ExitGames.Client.Photon;

public class PositionTrackerManager : MonoBehaviour
{
    public struct PositionInfo {
        public Vector2 Position;
        public int ClanId;
        public int EntityId;
        public float TimeOfLastUpdate;
        public bool IsInParty;

        public int GetMarkerId()
        {
            // Entity 42 gets marker 100042; create, update and destroy all use this id, so they
            // address the same marker.
            return EntityId + 100000;
        }

        public MapMarker CreateMapMarker()
        {
			// The name is looked up on every call, so an update after the clan names arrive shows
			// them.
			var name = DataServiceEntityName.GetName(EntityId);

            return new MapMarker{
                Id = GetMarkerId(),
                Position = new Vec2(Position.x, Position.y),
                Text = name,
                Image = IsInParty ? "icon-minimap-party" : "icon-minimap-clan",
                IsHiddenWithinRange = true,
                Layer = 1
            };
        }
    }

    public List<PositionInfo> Positions = new List<PositionInfo>();

    void Start()
    {
        UKMessenger.AddListener<int, Vec2, int>("positionUpdate.clan", gameObject, (clanId, position, entityId) => OnPositionNotification(clanId, position, entityId, false));
        // For party updates partyId is not passed on, and the entity id is stored in the ClanId
        // slot.
        UKMessenger.AddListener<int, Vec2, int>("positionUpdate.party", gameObject, (partyId, position, entityId) => OnPositionNotification(entityId, position, entityId, true));
        // Checks every second, starting one second after Start.
        InvokeRepeating("RemoveOld", 1f, 1f);
        StartCoroutine(CoRequestClanMemberNames());
    }

    IEnumerator CoRequestClanMemberNames()
    {
        // Starts at 0 and only clan ids above 0 are requested, so the first real clan triggers a
        // request; leaving and rejoining the same clan sends none.
        int lastRequestedClanId = 0;
        while (true) {
            if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance != null &&
                UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() != null &&
                UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody().ClanId > 0) {

                var clanId = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody().ClanId;
                if (lastRequestedClanId != clanId) {
                    lastRequestedClanId = clanId;

                    InGameState.Instance.DeferredSendClanGet(UKUnitySingletonManuallyCreated<Game>.Instance, clanId)
                        .Done((response) => {
                            // Any failure while reading the response is swallowed, leaving
                            // existing names as they were.
                            try {
                                var clanInfo = Data.Deserialize<ClanInfo>((response.Parameters[(byte)TalGame.Common.ParameterCode.ClanInfo] as byte[]));
                                if (clanInfo != null && clanInfo.Members != null) {
                                    foreach (var it in clanInfo.Members) {
                                        DataServiceEntityName.SetName(it.EntityId, it.Name);
                                    }
                                }
                            } catch {}
                        });
                }
            }

            yield return new WaitForSeconds(1);
        }
    }

    void NotifyCreate(PositionInfo pi) {
        UKMessenger.Broadcast<int, MapMarker>("net.MapMarkerCreate", pi.GetMarkerId(), pi.CreateMapMarker());
    }

    void NotifyUpdate(PositionInfo pi) {
        UKMessenger.Broadcast<int, MapMarker>("net.MapMarkerUpdate", pi.GetMarkerId(), pi.CreateMapMarker());
    }

    void NotifyDestroy(PositionInfo pi) {
        UKMessenger.Broadcast<int>("net.MapMarkerDestroy", pi.GetMarkerId());
    }

    void RemoveOld()
    {
        var treshold = 2f;
        // With a balancing timeout of 3 the limit is 5 seconds, so an entry last updated at 10 s
        // goes at the first check after 15 s; without GlobalBalancing the limit is 5 s.
        var maxTime = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance != null ? UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.Balancing.PositionTrackingUpdateTimeout + treshold : 5f;
        if (Positions != null) {
            for (var i = 0; i < Positions.Count; ++i) {
                if (Time.time - Positions[i].TimeOfLastUpdate > maxTime) {
                    var pi = Positions[i];
                    Positions.RemoveAt(i);
                    // Steps back so the element that moved into slot i is checked too.
                    --i;
                    NotifyDestroy(pi);
                }
            }
        }
    }

    void OnPositionNotification(int clanId, Vec2 position, int entityId, bool isInParty)
    {
        if (Positions != null) {
            for (var i = 0; i < Positions.Count; ++i) {
                if (Positions[i].EntityId == entityId) {
                    // PositionInfo is a struct, so the entry is replaced as a whole; IsInParty and
                    // ClanId take the latest notification's values.
                    var pi = new PositionInfo{ClanId = clanId, EntityId = entityId, Position = position.ToVector2(), TimeOfLastUpdate = Time.time, IsInParty = isInParty};
                    Positions[i] = pi;
                    NotifyUpdate(pi);
                    return;
                }
            }
            {
                var pi = new PositionInfo{ClanId = clanId, EntityId = entityId, Position = position.ToVector2(), TimeOfLastUpdate = Time.time, IsInParty = isInParty};
                Positions.Add(pi);
                NotifyCreate(pi);
            }
            
        }
    }
}
