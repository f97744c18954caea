using UnityEngine;
using System.Collections.Generic;
using TalGameCommon.Data;
using TalGameCommon;
using System;
using System.Linq;
using log4net;

/// <summary>
/// Body state component.
/// Summarizes certain state about a body's movement. It is mostly used (in the current setup) to 
/// control a body's animation. Optimally, it allows a decoupling, so that game state can be
/// "translated" into a different appearance without too complicated if statements.
/// </summary>
public class BodyState : UKMonoBehaviour {
    private static readonly ILog log = LogManager.GetLogger(typeof(BodyState));

	/// <summary>
	/// The field of view
	/// </summary>
	public float FovAngle = 240f;

    public Transform RotationTransform;
    public Transform AimRotationTransform;
    /// <summary>
    /// Gets a 360 degree view angle while spectating, FovAngle otherwise.
    /// </summary>
    public FOWRevealer FOWRevealer;
    /// <summary>
    /// Can be used to scale the mesh to sizes bigger than 1 or smaller (e.g. bosses, pets, children)
    /// </summary>
	public float MeshScale = 1f;

	/// <summary>
	/// How much does the mesh bend during moving? (in degree)
	/// </summary>
	public float BendRotation = 10f;

    /// <summary>
    /// How fast will max speed  be approximated
    /// </summary>
	public float MaxVelocityChange = 10f;

    /// <summary>
    /// Linear speed at which the body will rotate.
    /// </summary>
    public float RotateSpeed = 500f;

	/// <summary>
	/// Returns the current speed of the object (changes over time, usually)
	/// </summary>
	public float CurrentSpeed { get { return (this.CurrentMaxSpeed * this.Movement).magnitude;} }

    /// <summary>
    /// Sector of the movement, determined by the angle between view and movement direction
    /// </summary>
    public int MovementDirectionSector;

    /// <summary>
    /// Multiplicate with the current velocity to determine the max speed in a given sector (if non-moving, this is the identity)
    /// </summary>
    public float[] MovementDirectionSectorModifiers;

    /// <summary>
    /// Defines whether this body is moving or not.
    /// </summary>
    public bool IsMoving { get { return !IsNotAbleToMove && Movement.sqrMagnitude > 0.1f; } }

    /// <summary>
    /// Current maximum speed of the character. Is determined by generalChange and pointChange below.
    /// Usually, is a constant-ish.
    /// </summary>
    public float CurrentMaxSpeed;
	public float FactorForward, FactorBackward, FactorLeft, FactorRight;

    /// <summary>
    /// "Generall" max speed. Can be additionally altered by e.g. equipment, status changes. Doesn't regenerate upon death.
    /// </summary>
    public float BaseMaxSpeed;

    public float DegreeBetweenViewAndBody;


    public List<EffectType> ActiveEffects = new List<EffectType>();

    /// <summary>
    /// The direction (global) that the body is facing towards. It's alterable by the MoveByDirectionCommands (fly/walk/whatever)
    /// </summary>
    public Vector3 ViewAt;


    public bool IsNotAbleToMove;

    /// <summary>
    /// Flattened onto the ground plane so pitch of the rotation transform does not change the angle
    /// to the view.
    /// </summary>
    public Vector3 BodyRotationDirection
    {
        get
        {
            if (RotationTransform == null)
            {
                return Vector3.forward;
            }

            return UKMathHelper.ProjectOntoPlane(RotationTransform.TransformDirection(Vector3.forward), Vector3.up);
        }
    }

    /// <summary>
    /// Overall the movement of the body
    /// </summary>
    public Vector3 Movement;
    public Vector3 ViewForward;

    /// <summary>
    /// Fileld with <seealso cref="SkillCastStatus"/>
    /// </summary>
    public List<SkillCastStatus> SkillsStatus;
    public int ThirstStartGameTime;
    public int ThirstUntilGameTime;


    public bool IsDead;
    public bool IsOutOfLives;


    public string CharacterName;
    public CappedValueInt Health;
    public CappedValueInt Energy;

    public Weapon Weapon;
    public Armor Armor;
    public String OtherAssetOverride;

    public float HealthReg;
    public float EnergyReg;
    public float DeterminationCurrent;

    public String FullBodyOverrideAnimationState;

    public CharacterProgress Progress;

    /// <summary>
    /// For ships, we need to describe their height. This is the z offset.
    /// </summary>
    public float LevitateHeight;

    public bool IsHidden;

    public String OneShotAnimationToPlayNext;

    public int SecondsUntilDeterminationImmunityEnds;
    public bool IsCCImmunityActive;

    public bool IsSpectator;

    public bool IsNpc;

    public bool IsInSameParty;

    public string Pet;

    public bool IsClanFriend = false;
    public bool IsClanEnemy = false;

    BodyParts bodyParts;
    public List<int> IncomingEntityIdLinks;
    public List<int> OutgoingEntityIdLinks;
    public List<string> IncomingEntityIdLinkAssets;
    public List<string> OutgoingEntityIdLinkAssets;

    public Vector3? GetBodyPartPosition(BodyParts.BodyPartType part)
    {
        if (bodyParts != null)
        {
            var bodyPart = bodyParts.GetPart(part);
            if (bodyPart != null)
            {
                return bodyPart.transform.position;
            }
        }

        return null;
    }

    private void Start()
    {
        var self = this.gameObject;
        // Captures the GameObject so a destroyed or inactive body ignores the broadcast.
        UKMessenger.AddListener("clan.invalidate", this.gameObject, () =>
        {
            if (self != null && self.activeInHierarchy && LocalControlled.Instance != null)
            {
                var self2 = BodyManager.Instance.FindByEntityId(GetComponent<EntityInfo>().EntityId);
                if (self2 != null)
                {
                    // Passes this body's own clan id, so the flags tell its standing against the local
                    // player's clan.
                    UpdateClanFriendEnemyFlags(self2.MostRecentBodyData.ClanId);
                }
            }
        });
    }

    /// <summary>
    /// This is called each frame. It determines the state of the movement - including
    /// the design aspects of the "bending" in movement directions
    /// </summary>
    public void CalculateMovementStateVariables()
    {
        // get the 2d vector, which is used to express the direction of the view
        Vector3 viewDistance = this.ViewAt - this.transform.position;
        // Guards normalisation of a zero vector when ViewAt equals the body position.
        if (viewDistance.sqrMagnitude > 0)
        {
            ViewForward = viewDistance.normalized;
        }
        else
        {
            ViewForward = Vector3.forward;
        }

        // figure out the 2d vector of the direction, according to the view direction
        Vector3 side = Vector3.Cross(ViewForward, Vector3.up) * -1;
        float numForward = Vector3.Dot(Movement, ViewForward);
        float numSide = Vector3.Dot(Movement, side);
        numForward = Mathf.Clamp(numForward, -1f, 1f);
        numSide = Mathf.Clamp(numSide, -1f, 1f);
        // Rounding after clamping makes each factor 0 or 1; example: forward 0.6 and side -0.4
        // give forward 1 and side 0 (0.4 rounds down).
        numForward = Mathf.Round(numForward);
        numSide = Mathf.Round(numSide);

        // output this in different possible directions
        FactorForward = Mathf.Max(0, numForward);
        FactorBackward = Mathf.Max(0, -numForward);
        FactorRight = Mathf.Max(0, numSide);
        FactorLeft = Mathf.Max(0, -numSide);

        DegreeBetweenViewAndBody = (ViewForward.sqrMagnitude > 0) ? Quaternion.Angle(Quaternion.LookRotation(ViewForward), Quaternion.LookRotation(BodyRotationDirection)) : 0;

        // now let's determine a sector - which becomes relevant for the effects on movement speed
        if (Movement.sqrMagnitude > 0)
        {
            // can be between 0 <= deg <= 180
            var degMovementView = Quaternion.Angle(Quaternion.LookRotation(ViewForward), Quaternion.LookRotation(Movement));

            var numSectors = 4;
            // Example: 100 degrees gives round(100/180*4)=round(2.22)=2; 180 degrees gives sector
            // 4.
            MovementDirectionSector = Mathf.RoundToInt((degMovementView / 180f) * numSectors);

        }
        else {
            MovementDirectionSector = 0;
        }

    }

    /// <summary>
    /// Update state when current user clan has changed
    /// </summary>
    /// <param name="selfClanId"></param>
    public void UpdateClanFriendEnemyFlags(int selfClanId)
    {
        // Cleared first so a body without a clan or without data keeps neither flag.
        IsClanEnemy = false;
        IsClanFriend = false;
        // Clan ids of 0 or below mean no clan.
        if (selfClanId > 0 && LocalControlled.Instance != null)
        {
            var local = LocalControlled.Instance.GetBody();
            if (local != null && local.ClanId > 0)
            {
                var clanInfo = DataServiceClans.Instance.GetClan(local.ClanId);
                if (clanInfo != null)
                {
                    // Alliance lists come from the local player's clan, so the flags describe this
                    // body relative to the local player.
                    IsClanEnemy = clanInfo.AllianceEnemyClanIds != null && clanInfo.AllianceEnemyClanIds.Contains(selfClanId);
                    IsClanFriend = clanInfo.AllianceFriendClanIds != null && clanInfo.AllianceFriendClanIds.Contains(selfClanId);
                }
            }
        }
    }

    void Update()
    {
        CalculateMovementStateVariables();
        var direction = this.ViewAt - this.transform.position;
        if (AimRotationTransform != null && direction.sqrMagnitude > 0)
        {
            // Aims at ViewAt directly, not the flattened direction, so the aim can tilt up or
            // down.
            AimRotationTransform.rotation = Quaternion.LookRotation(this.ViewAt - this.transform.position);
        }

        if (RotationTransform != null)
        {
            // Spectators hide their visible rotation model.
            RotationTransform.gameObject.SetActive(!IsSpectator);
        }

        if (this.FOWRevealer != null)
        {
            this.FOWRevealer.fovAngle = IsSpectator ? 360 : FovAngle;
        }

    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(transform.position, ViewAt);

        Gizmos.color = Color.red;
        Gizmos.DrawRay(this.transform.position, Movement.normalized * 5.0f);

        Gizmos.color = Color.blue;
        Gizmos.DrawRay(this.transform.position, ViewForward.normalized * 5.0f);
        Gizmos.color = Color.cyan;
        Gizmos.DrawRay(this.transform.position, BodyRotationDirection.normalized * 5.0f);

        Vector3 side = Vector3.Cross(ViewForward, Vector3.up);

        Gizmos.color = Color.gray;
        Gizmos.DrawRay(this.transform.position, side.normalized * 5.0f);
    }

    /// <summary>
    /// For a given skill bar number, returns the skill id of the skill on that bar
    /// </summary>
    /// <param name="skillNr"></param>
    /// <returns></returns>
    public int GetSkillIdFromNr(int skillNr)
    {
        if (this.SkillsStatus == null)
        {
            return -1;
        }

        // Out-of-range slots return -1 like a missing list.
        if (0 <= skillNr && skillNr < this.SkillsStatus.Count)
        {
            return this.SkillsStatus[skillNr].Id;
        }
        return -1;
    }

    /// <summary>
    /// a status is said to be on cooldown, if *DIFFERENT* (not thesame!) duplicate uses of the
    /// status are prohibited.
    /// Not all skills are on cooldown after use, though, and therefore have no status that's attributed to...
    /// </summary>
    /// <param name="skillNr"></param>
    /// <param name="gameTime"></param>
    /// <returns></returns>
    public bool IsSkillNrOnCooldown(int skillNr, float gameTime)
    {
        if (this.SkillsStatus != null)
        {
            if (0 <= skillNr && skillNr < this.SkillsStatus.Count)
            {
                var status = this.SkillsStatus[skillNr];
                // Inclusive: the exact cooldown end time still counts as cooling down.
                if (gameTime <= status.CooldownUntilGameTime)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// if the entity is in the process of casting, returns the status of the skill it's 
    /// casting (else, null)
    /// </summary>
    /// <param name="gameTime"></param>
    /// <returns></returns>
    public SkillCastStatus GetStatusOfCastingSkill(double gameTime)
    {
        if (this.SkillsStatus != null)
        {
            for (var i = 0; i < this.SkillsStatus.Count; i++)
            {
                var status = this.SkillsStatus[i];
                // Returns the first matching slot; both bounds are inclusive.
                if (status.CastStartGameTime <= gameTime
                    && gameTime <= status.CastUntilGameTime)
                {
                    return status;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// convenience
    /// </summary>
    /// <param name="gameTime"></param>
    /// <returns></returns>
    public bool IsCastingASkill(double gameTime)
    {
        return GetStatusOfCastingSkill(gameTime) != null;
    }

    /// <summary>
    /// Add a new effect to the body. Will be added to delegate objects.
    /// </summary>
    /// <param name="effectType"></param>
    public void AddEffect(EffectType effectType) {
        log.DebugFormat("add effect {0}", effectType);
        // SendMessage requires a receiver here, so a body without a Vfx handler logs an error.
        gameObject.SendMessage("VfxAddEffect", effectType);
        ActiveEffects.Add(effectType);
    }

    public void RemoveEffect(EffectType effectType) {
        log.DebugFormat("remove effect {0}", effectType);
        gameObject.SendMessage("VfxRemoveEffect", effectType);
        // Removes only one occurrence; the same effect added twice must be removed twice.
        ActiveEffects.Remove(effectType);
    }

    public void RemoveAllEffects()
    {
        log.DebugFormat("remove all effects");
        gameObject.SendMessage("VfxRemoveAllEffects");
        ActiveEffects.Clear();
    }

    public void MeshBakerFinished() {
        Rebind();
    }

    private void Rebind() {
        // Called after baking because BodyParts lives on the baked child mesh.
        bodyParts = GetComponentInChildren<BodyParts>();
    }

    public void NotifyHeal(float amount) {
        gameObject.SendMessage("OnHeal", amount);
    }

    public void NotifyDamage(float amount) {
        gameObject.SendMessage("OnDamage", amount);
    }
}
