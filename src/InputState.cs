/*
 * Feeds movement, view target and skill use into a body. Each frame, Movement and ViewAt are
 * copied to BodyState. While UsingSkill is set, a skill animation starts on BodyCasting at most
 * once per SkillDuration, and SkillDuration later Shoot spawns a local projectile flown toward
 * ViewAt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BodyState))]
[RequireComponent(typeof(BodyCasting))]
public class InputState : MonoBehaviour
{
    private BodyState bodyState;
    private BodyCasting bodyCasting;

    public Vector3 ViewAt;
    public Vector3 Movement;

    public bool UsingSkill = false;
    public int SkillNr = -1;
    public float SkillDuration = 0.25f;

    public bool ShootProjectile = true;
    public GameObject ProjectilePrefab;
    public Vector3 ProjectileStartDisplacement;
    public float ProjectileSpeed = 5f;

    private float blockAnimUntil = 0;

    public List<string> SkillAnimNames = new List<string>() { "default", "second", "key1", "key2", "key3", "key4" };

    void Awake()
    {
        bodyState = GetComponent<BodyState>();
        bodyCasting = GetComponent<BodyCasting>();
    }

    void Update()
    {
        bodyState.Movement = Movement;
        bodyState.ViewAt = ViewAt;

        // With SkillDuration 0.25 and a start at time 10, the next start can come after 10.25,
        // which is also when this start's Shoot runs. ViewAt is read at shoot time.
        if (UsingSkill && Time.time > blockAnimUntil)
        {
            string animName = GetAnimNameFromSkill();
            bodyCasting.StartSkillAnimation(animName, SkillDuration);
            blockAnimUntil = Time.time + SkillDuration;

            Invoke("Shoot", SkillDuration);
        }
    }

    void Shoot()
    {
        if (ProjectilePrefab == null)
        {
            return;
        }
        if (!ShootProjectile)
        {
            return;
        }

        Vector3 projectileStart = transform.position + ProjectileStartDisplacement;
        var go = Instantiate(ProjectilePrefab, transform.position + ProjectileStartDisplacement, Quaternion.identity) as GameObject;
        NetworkControlledProjectile netProj = go.GetComponentInChildren<NetworkControlledProjectile>();

        if (netProj != null)
        {
            // Network-driven movement is switched off here, and FakeProjectile, added next, moves
            // the projectile instead.
            netProj.enabled = false;
        }

        go.AddComponent<FakeProjectile>();
        ProjectileState state = go.GetComponent<ProjectileState>();
        state.StartGameTime = Time.time;
        state.EndGameTime = Time.time;
        state.StartPosition = projectileStart;
        state.EndPosition = ViewAt;

        var offsetMarker = state.EndPosition - state.StartPosition;

        // Flight time is distance over speed, so 10 units at 5 takes 2 s. A negative speed leaves
        // the end time equal to the start, and the projectile is removed on its next update.
        if (ProjectileSpeed >= 0)
        {
            state.EndGameTime = state.StartGameTime + offsetMarker.magnitude / ProjectileSpeed;
        }
    }

    string GetAnimNameFromSkill()
    {
        // An out-of-range SkillNr, including the default -1, falls back to "default".
        if (SkillNr >= 0 && SkillNr < SkillAnimNames.Count)
        {
            return SkillAnimNames[SkillNr];
        }

        return "default";
    }
}
