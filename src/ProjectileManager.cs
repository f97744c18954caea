/*
 * Creates, tracks and updates the GameObjects of network-driven projectiles, keyed by projectile
 * id. SpawnProjectile builds an object from the projectile's asset prefab and may move its start
 * to the source body. It fills in the object's ProjectileState, including a duration measured from
 * local extrapolated game time. UpdateProjectile refreshes the path and times, and
 * DespawnProjectile triggers the impact and forgets the entry. Every call broadcasts a matching
 * messenger event with the id, even when the id is unknown or already present.
 */
using System.Collections.Generic;
using log4net;
using UnityEngine;

public class ProjectileManager : UKUnitySingletonManuallyCreated<ProjectileManager>
{
    private static readonly ILog log = LogManager.GetLogger(typeof(ProjectileManager));

    /// <summary>
    /// Holds one entry per live projectile id; entries are added by SpawnProjectile and removed
    /// only by DespawnProjectile.
    /// </summary>
    private readonly Dictionary<int, ProjectileGameObjectContainer> projectileMap = new Dictionary<int, ProjectileGameObjectContainer>();

    public float TimeoutToFakeToLocalStartGameTime;

    public string FallbackPrefab;

    /// <summary>
    /// Added to converted server positions to lift or shift the visual path.
    /// </summary>
    public Vector3 ProjectileDisplacementStart = new Vector3(0, 0, 0);
    public Vector3 ProjectileDisplacementEnd = new Vector3(0, 0, 0);

    public LayerMask ProjectileCollisionMask;
    public byte ProjectileCollisionGridThreshold = 0;

    /// <summary>
    /// Extra seconds past the projectile's lifetime before the object is destroyed regardless; zero
    /// or less turns this off.
    /// </summary>
    public float EmergencyDestroyTimeout = 5;
    public float MinTime = 0.1f;

    /// <summary>
    /// Maximum distance between the server start and the source body point for the start to snap to
    /// the body.
    /// </summary>
    public float AdjustStartPosToSourceThreshold = 3;
    public BodyParts.BodyPartType AdjustStartPosBodyPart = BodyParts.BodyPartType.HAND_LEFT;
    public float InitialStartDistanceAddition = 0.1f;

    public void SpawnProjectile(TalGameCommon.Data.Projectile projectile)
    {
        // A duplicate id spawns nothing, but the spawn event is still broadcast.
        if (!this.projectileMap.ContainsKey(projectile.Id))
        {
            Vector3 startPosition = InGameUnits.InGameToUnity(projectile.PositionStart, 0.0f) + this.ProjectileDisplacementStart;
            Vector3 endPosition = InGameUnits.InGameToUnity(projectile.PositionEnd, 0.0f) + this.ProjectileDisplacementEnd;

            // The prefab comes from the prefab database by asset name, falling back to
            // FallbackPrefab. It is first aimed from start to end and re-aimed below once the
            // start is final.
            GameObject go = UnityEngine.Object.Instantiate(
                    UKUnitySingletonManuallyCreated<InGamePrefabDb>.Instance.FindPrefabByNameCached(projectile.Asset, this.FallbackPrefab),
                    startPosition, Quaternion.LookRotation(endPosition - startPosition, Vector3.up)) as GameObject;
            go.name = "p_" + projectile.Id;
            EntityInfo entityInfo = go.AddComponent<EntityInfo>();
            entityInfo.EntityId = projectile.Id;
            entityInfo.Type = EntityInfo.EntityType.Projectile;
            entityInfo.Radius = projectile.Radius;

            go.transform.parent = transform;

            // The container caches the two components used later, as found on the prefab instance.
            ProjectileGameObjectContainer goContainer = new ProjectileGameObjectContainer()
            {
                GameObject = go,
                NetworkControlledProjectile = go.GetComponent<NetworkControlledProjectile>(),
                ProjectileState = go.GetComponent<ProjectileState>()
            };

            // A source id of zero or less, or a missing BodyManager, keeps the server start
            // position.
            if (projectile.SourceEntityId > 0 && BodyManager.Instance != null)
            {
                BodyGameObjectContainer source = BodyManager.Instance.FindByEntityId(projectile.SourceEntityId);
                if (source != null && source.GameObject != null && source.BodyState != null)
                {
                    Vector3 sourcePos = source.GameObject.transform.position + this.ProjectileDisplacementStart;
                    // The chosen body part's position is used when the body state can provide it;
                    // otherwise the body's root plus the start displacement is used.
                    Vector3? tempSourcePos = source.BodyState.GetBodyPartPosition(this.AdjustStartPosBodyPart);
                    if (tempSourcePos != null)
                    {
                        sourcePos = (Vector3)tempSourcePos;
                    }
                    // With threshold 3, a server start 2 units from the hand snaps to the hand,
                    // while one 5 units away is kept.
                    if (Vector3.Distance(startPosition, sourcePos) < this.AdjustStartPosToSourceThreshold)
                    {
                        startPosition = sourcePos;
                    }
                }
            }

            // The start is pushed toward the end, but only when the path is longer than the push:
            // start (0,0,0), end (10,0,0) and 0.1 give (0.1,0,0).
            if (Vector3.Distance(startPosition, endPosition) > InitialStartDistanceAddition)
            {
                startPosition += (endPosition - startPosition).normalized * InitialStartDistanceAddition;
            }

            // The start may have moved above, so position and facing are set again.
            go.transform.position = startPosition;
            go.transform.rotation = Quaternion.LookRotation(endPosition - startPosition, Vector3.up);

            goContainer.ProjectileState.StartPosition = startPosition;
            goContainer.ProjectileState.EndPosition = endPosition;
            goContainer.ProjectileState.StartGameTime = projectile.TimeStart;
            goContainer.ProjectileState.EndGameTime = projectile.TimeEnd;
            goContainer.ProjectileState.SourceEntityId = projectile.SourceEntityId;
            goContainer.ProjectileState.Radius = projectile.Radius;
            goContainer.ProjectileState.DestroyOnCollision = projectile.DestroyOnCollision;

            goContainer.ProjectileState.CollisionMask = this.ProjectileCollisionMask;
            goContainer.ProjectileState.CollisionGridThreshold = this.ProjectileCollisionGridThreshold;

            double playerTime = UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.GameTimeLocalExtrapolated;
            // The remaining flight time is measured against the local clock and is not limited to
            // the server's full span: TimeEnd 105.0 at local time 104.95 gives 0.05, which is
            // raised to MinTime 0.1.
            float adjustedDuration = (float)(projectile.TimeEnd - playerTime);
            if (adjustedDuration < this.MinTime)
            {
                adjustedDuration = this.MinTime;
            }
            goContainer.ProjectileState.AdjustedDuration = adjustedDuration;

            this.projectileMap[projectile.Id] = goContainer;

            if (this.EmergencyDestroyTimeout > 0)
            {
                // The lifetime comes from the server times, so the backup destroy fires
                // EmergencyDestroyTimeout seconds after the nominal flight ends.
                float lifeTime = (float)(projectile.TimeEnd - projectile.TimeStart);
                UnityEngine.Object.Destroy(go, lifeTime + this.EmergencyDestroyTimeout);
            }
        }
        UKMessenger.Broadcast("projectile.spawn", projectile.Id);
    }

    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    public ProjectileGameObjectContainer FindByEntityId(int id)
    {
        if (this.projectileMap.ContainsKey(id))
        {
            return this.projectileMap[id];
        }
        return null;
    }

    public void DespawnProjectile(int id)
    {
        if (this.projectileMap.ContainsKey(id))
        {
            // The impact runs only if the prefab has a NetworkControlledProjectile; the GameObject
            // is not destroyed here.
            NetworkControlledProjectile networkControlledProjectile = this.projectileMap[id].NetworkControlledProjectile;
            if (networkControlledProjectile != null)
            {
                networkControlledProjectile.TriggerImpact();
            }
            this.projectileMap.Remove(id);
        }
        UKMessenger.Broadcast("projectile.despawn", id);
    }

    public void UpdateProjectile(TalGameCommon.Data.Projectile projectile)
    {
        // Only the path endpoints and times are refreshed; AdjustedDuration and the transform keep
        // the values set at spawn.
        if (this.projectileMap.ContainsKey(projectile.Id))
        {
            ProjectileGameObjectContainer goContainer = this.projectileMap[projectile.Id];

            Vector3 startPosition = InGameUnits.InGameToUnity(projectile.PositionStart, 0.0f) + this.ProjectileDisplacementStart;
            Vector3 endPosition = InGameUnits.InGameToUnity(projectile.PositionEnd, 0.0f) + this.ProjectileDisplacementEnd;

            goContainer.ProjectileState.StartPosition = startPosition;
            goContainer.ProjectileState.EndPosition = endPosition;
            goContainer.ProjectileState.StartGameTime = projectile.TimeStart;
            goContainer.ProjectileState.EndGameTime = projectile.TimeEnd;
        }
        UKMessenger.Broadcast("projectile.update", projectile.Id);
    }
}
