/*
 * Keeps the client-side game objects of bodies in bodyMap, keyed by entity id. SpawnBody creates
 * an object from Prefab the first time an id is seen; for an id already known it only stores the
 * newer data. UpdateBodyData and UpdateBodyCore refresh MostRecentBodyData for known ids and
 * ignore unknown ones. Every change goes through UpdateBodyHelper to the network controller, the
 * local control manager and the UI message. DespawnBody destroys the object and removes its entry.
 */
using System;
using System.Collections.Generic;
using log4net;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using UnityEngine;

public class BodyManager : UKUnitySingletonManuallyCreated<BodyManager>
{
    // --------------------------------------------- static fields, singleton

    private static readonly ILog log = LogManager.GetLogger(typeof(BodyManager));

    // --------------------------------------------- fields

    public GameObject Prefab;

    // --------------------------------------------- public methods

    public void SpawnBody(Body body)
    {
        BodyGameObjectContainer bgoc = null;

        if (this.bodyMap.TryGetValue(body.Id, out bgoc))
        {
            // bits arrived too late. just save the incoming data.
            bgoc.MostRecentBodyData = body;
            // For a repeated id no new object is made, but the update is forced just as on a first
            // spawn.
            this.UpdateBodyHelper(bgoc, true);

            if (log.IsInfoEnabled)
            {
                log.InfoFormat("2x spawn message without spawn of id {0}", body.Id);
            }
        }
        else
        {
            var bodyGo = (GameObject) UnityEngine.Object.Instantiate(this.Prefab);
            bodyGo.name = "b_" + body.Id;

            var ei = bodyGo.AddComponent<EntityInfo>();
            ei.EntityId = body.Id;
            ei.Type = EntityInfo.EntityType.Body;
            ei.Radius = body.Radius;

            bodyGo.transform.parent = this.transform;

            // This runs after parenting, so the reset applies relative to this manager's
            // transform.
            bodyGo.ResetTransformLocal();

            bgoc = new BodyGameObjectContainer()
            {
                GameObject   = bodyGo,
                NetworkControlled = bodyGo.GetComponent<NetworkControlled>(),
                BodyState = bodyGo.GetComponent<BodyState>(),
                BodyCasting = bodyGo.GetComponent<BodyCasting>(),
                MostRecentBodyData = body,
            };
            // The entry is stored before UpdateBodyHelper and the spawn message, so receivers can
            // already find the body with FindByEntityId.
            this.bodyMap[body.Id] = bgoc;

            this.UpdateBodyHelper(bgoc, true);

            // SendMessage reaches only components on the root object, not its children, and no
            // receiver is required.
            bgoc.GameObject.SendMessage("OnInitialBodySpawn", body, SendMessageOptions.DontRequireReceiver);
        }



        // This is broadcast for both first and repeated spawns, with the container read back from
        // the map.
        UKMessenger.Broadcast("body.spawn", body.Id, this.bodyMap[body.Id]);
    }

    public void UpdateBodyData(Body body)
    {
        BodyGameObjectContainer bgoc = null;

        if (this.bodyMap.TryGetValue(body.Id, out bgoc))
        {
            bgoc.MostRecentBodyData = body;
            this.UpdateBodyHelper(bgoc, false);
        }
    }

    public void UpdateBodyCore(CoreUpdate cu)
    {
        BodyGameObjectContainer bgoc;

        if (this.bodyMap.TryGetValue((int) cu.Id, out bgoc))
        {
            var body = bgoc.MostRecentBodyData;

            body.Health.Set(0, cu.HealthCurrent, body.Health.Max);
            body.Energy.Set(0, cu.EnergyCurrent, body.Energy.Max);

            body.HealthReg = (float) cu.HealthReg;
            body.EnergyReg = (float) cu.EnergyReg;

            body.DeterminationCurrent.Value = cu.DeterminationCurrent;

            // The look-at distance is measured before Position is overwritten, and that old
            // distance is passed into the new LookAt built from the update.
            var oldLookAtDist = body.Position.DistTo(body.LookAt);

            body.Position = cu.Position;
            body.LookAt = cu.LookAtFromPositionAndDegreeWithLength(oldLookAtDist);
            body.CurrentMaxSpeed = cu.CurrentMaxSpeed;
            body.IsUnableToMove = cu.IsUnableToMove;
            body.IsDead = cu.IsDead;
            body.PositionChangeCounter = cu.PositionChangeCounter;
            body.LastRelativeTeleportTickMod = cu.LastRelativeTeleportTickMod;
            // Velocity is zero while the body is unable to move; otherwise it is the last movement
            // direction times the current max speed. For example, direction (1,0) with speed 3
            // gives (3,0).
            body.Velocity = cu.IsUnableToMove ? Vec2.Zero : cu.LastMovementDirection * cu.CurrentMaxSpeed;

            body.IsHidden = cu.IsHidden;
            body.SecondsUntilDeterminationImmunityEnds = cu.SecondsUntilDeterminationImmunityEnds;

            body.IsCCImmunityActive = cu.IsCCImmunityActive;
            this.UpdateBodyHelper(bgoc, false);
        }
    }

    private void UpdateBodyHelper(BodyGameObjectContainer bgoc, bool forced)
    {
        // forced is true only on spawns. NetworkControlled is skipped when it is missing or
        // disabled.
        if (bgoc.NetworkControlled != null && bgoc.NetworkControlled.enabled)
        {
            bgoc.NetworkControlled.UpdateBody(bgoc.MostRecentBodyData, forced);
        }

        if (LocalControlledManager.Instance != null)
        {
            LocalControlledManager.Instance.UpdateBody(bgoc.MostRecentBodyData);
        }

        UKMessenger.Broadcast("ui.body.updateAll", bgoc.MostRecentBodyData);
    }

    public void DespawnBody(int id)
    {
        if (this.bodyMap.ContainsKey(id))
        {
            this.bodyMap[id].GameObject.BroadcastMessage("OnDespawn", SendMessageOptions.DontRequireReceiver);
            Destroy(this.bodyMap[id].GameObject);
            this.bodyMap.Remove(id);

            UKMessenger.Broadcast("body.despawn", id);
        }

        // This runs even when the id was not in the map.
        LocalControlledManager.Instance.StopControlling(id);
    }

    // --------------------------------------------- public API

    public void Visit(Func<Int32, BodyGameObjectContainer, bool> visitor)
    {
        // Iteration stops at the first visitor that returns true, in the dictionary's own order.
        foreach (var bodyGoEntry in this.bodyMap)
        {
            if (visitor(bodyGoEntry.Key, bodyGoEntry.Value))
            {
                return;
            }
        }
    }

    public BodyGameObjectContainer FindNearestByPosition(Vector3 pos)
    {
        BodyGameObjectContainer bgoc = null;
        var minDist = Single.MaxValue;

        // A linear scan: it returns null for an empty map, and when two distances are equal it
        // keeps the first one found.
        foreach (var entry in this.bodyMap)
        {
            var dist = Vector3.Distance(pos, entry.Value.GameObject.transform.position);

            if (dist < minDist)
            {
                bgoc = entry.Value;
                minDist = dist;
            }
        }

        return bgoc;
    }

    public BodyGameObjectContainer FindByEntityId(Int32 id)
    {
        BodyGameObjectContainer target = null;
        // An unknown id leaves target as null, so null is returned.
        this.bodyMap.TryGetValue(id, out target);

        return target;
    }

    // --------------------------------------------- fields

    private Dictionary<Int32, BodyGameObjectContainer> bodyMap = new Dictionary<Int32, BodyGameObjectContainer>();
}
