/*
 * Singleton that turns an asset name into a live effect. It looks up the prefab by name in
 * InGamePrefabDb, instantiates it with identity rotation, parents it under this manager and passes
 * an EffectParameter to any component with a SetParameter method. In non-live builds it adds
 * VfxAlertIfNotDestroyed. The three spawn methods differ in where position and parameters come
 * from: a BodyState it then follows, a GameEvent, or the caller.
 */
using log4net;
using TalGameCommon.Data;
using UnityEngine;

public class VfxManager : UKUnitySingletonManuallyCreated<VfxManager> {
    private static readonly ILog log = LogManager.GetLogger(typeof(VfxManager));
    /// <summary>
    /// Passed with every asset name to FindPrefabByNameCached.
    /// </summary>
    public string FallbackEffectPrefab;

    /// <summary>
    /// Generic slots whose meaning is up to the receiving effect. VfxHelper reads Bool as whether
    /// to keep following and EntityId to find the body.
    /// </summary>
    public struct EffectParameter {
        public Vector3 Pos0;
        public float Size0;
        public Vector3 Pos1;
        public float Size1;
        public float Duration;
        public bool Bool;
        public int EntityId;
        public EffectParameter(Vector3 pos0, float size0, Vector3 pos1, float size1, float duration, bool boolean, int entityId) {
            Pos0 = pos0;
            Size0 = size0;
            Pos1 = pos1;
            Size1 = size1;
            Duration = duration;
            Bool = boolean;
            EntityId = entityId;
        }
    }

    public GameObject SpawnFromCast(BodyState linkToThis, string castAsset) {
        var pos = linkToThis.transform.position;
        var rot = Quaternion.identity;

        var inst = Instantiate(UKUnitySingletonManuallyCreated<InGamePrefabDb>.Instance.FindPrefabByNameCached(castAsset, FallbackEffectPrefab), pos, rot);
        // Assigning parent keeps the world position given to Instantiate.
        inst.transform.parent = gameObject.transform;
        if (log.IsDebugEnabled) {
            log.Debug(inst.ToString());
        }

        // Only the two positions are set. Size, duration, Bool and EntityId keep their defaults of
        // 0 or false.
        var args = new EffectParameter {
            Pos0 = pos,
            Pos1 = pos
        };
        // DontRequireReceiver lets prefabs without a SetParameter handler spawn without error. The
        // message is sent before the link starts, so receivers see both positions at the body's
        // spawn point.
        inst.SendMessage("SetParameter", args, SendMessageOptions.DontRequireReceiver);
        // Follows the body's position and aim rotation every frame until the effect or the body
        // goes away.
        VfxHelper.LinkToBodyState(inst, linkToThis, true, true);


        // The alert component is added only in non-live builds.
        if (!TalGame.Common.BuildInfo.IsLive()) {
            inst.AddComponent<VfxAlertIfNotDestroyed>();
        }
        return inst;
    }

    public GameObject SpawnFromEvent(GameEvent ev) {
        // The event position is converted from in-game units to Unity space.
        var pos = InGameUnits.InGameToUnity(ev.PositionOrZero);
        var rot = Quaternion.identity;

        var inst = Instantiate(UKUnitySingletonManuallyCreated<InGamePrefabDb>.Instance.FindPrefabByNameCached(ev.Asset, FallbackEffectPrefab), pos, rot);
        inst.transform.parent = gameObject.transform;

        // posA equals the spawn position. posB comes from the event's second position, and both
        // become zero when the event has none.
        var posA = InGameUnits.InGameToUnity(ev.PositionOrZero);
        var posB = InGameUnits.InGameToUnity(ev.Position2OrZero);

        if (log.IsDebugEnabled) {
            log.Debug(inst.ToString());
        }
        var args = new EffectParameter {
            Pos0 = posA,
            Size0 = ev.Size0,
            Pos1 = posB,
            Size1 = ev.Size1,
            Duration = ev.Duration,
            Bool = ev.Bool,
            EntityId = ev.EntityId
        };
        inst.SendMessage("SetParameter", args, SendMessageOptions.DontRequireReceiver);

        if (!TalGame.Common.BuildInfo.IsLive()) {
            inst.AddComponent<VfxAlertIfNotDestroyed>();
        }
        return inst;
    }

    /// <summary>
    /// The caller supplies the position and parameters, which are forwarded unchanged; nothing
    /// links the effect to a body here.
    /// </summary>
    public GameObject SpawnFromParameter(Vector3 pos, string asset, EffectParameter param) {
        var rot = Quaternion.identity;

        var inst = Instantiate(UKUnitySingletonManuallyCreated<InGamePrefabDb>.Instance.FindPrefabByNameCached(asset, FallbackEffectPrefab), pos, rot);
        inst.transform.parent = gameObject.transform;
        if (log.IsDebugEnabled) {
            log.Debug(inst.ToString());
        }
        inst.SendMessage("SetParameter", param, SendMessageOptions.DontRequireReceiver);

        if (!TalGame.Common.BuildInfo.IsLive()) {
            inst.AddComponent<VfxAlertIfNotDestroyed>();
        }
        return inst;
    }
}
