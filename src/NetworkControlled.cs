/*
 * Drives a remotely simulated character from server snapshots. UpdateBody records each Body's
 * position, velocity and teleport state in a RemotePosition sample buffer and copies the body's
 * other fields into BodyState for other components to read. Update then asks RemotePosition for a
 * smoothed position at the game's delayed extrapolated time and writes it to the transform. The
 * public Correction fields are inspector tuning, copied into RemotePosition every frame.
 */
using System.Collections.Generic;
using MireVio;
using log4net;
using PrilaRia;
using TalGameCommon.Data;
using UnityEngine;

[RequireComponent(typeof (BodyState))] public class NetworkControlled : MonoBehaviour
{
  /// <summary>
  /// Minimum CurrentMaxSpeed for UpdateBody to report a movement direction, e.g. a speed of 0.3
  /// against the default 0.5 gives zero Movement.
  /// </summary>
  public float VelocityMovementThreshold = 0.5f;
  private RemotePosition remotePosition = new RemotePosition();
  public float CorrectionForceDistanceThreshold = 3f;
  public float CorrectionIgnoreDistanceThreshold = 0.5f;
  public float CorrectionSpeedFactor = 1f;
  public float CorrectionExtrapolateDeltaTimeLimit = 0.5f;
  public float CorrectionForceCorrectPositionAfterTimeWithoutMovement = 1f;
  public float CorrectionDirectionSmoothTime = 0.05f;
  public float CorrectionDirectionSmoothThreshold = 0.5f;
  public int SmoothGetMode = 1;
  private static readonly ILog log = LogManager.GetLogger(typeof (NetworkControlled));
  public bool SpawnDebugPositionMarkers;
  private BodyState bodyState;
  private CapsuleCollider capsuleCollider;
  /// <summary>
  /// Highest teleport tick already passed to RemotePosition; it starts at 0, so only ticks above 0
  /// count.
  /// </summary>
  private int lastRelativeTickOfProcessedTeleport;
  public float SMTimeOffset;
  public float SMDistanceThreshold;

  private void Start()
  {
    // Update reads Game.Instance, so without a game the component switches itself off after a
    // warning.
    if (Game.Instance == null)
    {
      if (log.IsWarnEnabled)
        log.Warn("there is not game instance -> network controlled is disabled");
      this.enabled = false;
    }
  }

  private void Awake()
  {
    this.bodyState = this.GetComponent<BodyState>();
    this.capsuleCollider = this.GetComponent<CapsuleCollider>();
  }

  private void Update()
  {
    // These are copied every frame so inspector edits take effect during play.
    this.remotePosition.IgnoreCorrectionThreshold = this.CorrectionIgnoreDistanceThreshold;
    this.remotePosition.ForceCorrectionThreshold = this.CorrectionForceDistanceThreshold;
    this.remotePosition.CorrectionSpeedFactor = this.CorrectionSpeedFactor;
    this.remotePosition.ExtrapolateDeltaTimeLimit = this.CorrectionExtrapolateDeltaTimeLimit;
    this.remotePosition.ForceCorrectPositionAfterTimeWithoutMovement = this.CorrectionForceCorrectPositionAfterTimeWithoutMovement;
    this.remotePosition.SmoothDampTime = this.CorrectionDirectionSmoothTime;
    this.remotePosition.SmoothDampThreshold = this.CorrectionDirectionSmoothThreshold;
    this.remotePosition.SMTimeOffset = this.SMTimeOffset;
    this.remotePosition.SMDistanceThreshold = this.SMDistanceThreshold;
    this.remotePosition.SmoothGetMode = this.SmoothGetMode;
    double timeGameLocalDelayedExtrapolated = Game.Instance.GameTimeLocalDelayedExtrapolated;
    // Time.smoothDeltaTime is the frame time averaged over recent frames.
    this.bodyState.transform.position = this.remotePosition.SmoothGet(timeGameLocalDelayedExtrapolated, Time.smoothDeltaTime, this.bodyState.transform.position);
  }

  private void SpawnPositionUpdateDebug(int changeCount, Vector3 pos, double time, Vector3 lastMovementDirection)
  {
    // Markers appear only with the debug flag on; each call adds a new GameObject named after this
    // one with an "_pu" suffix.
    if (!this.SpawnDebugPositionMarkers)
      return;
    GameObject gameObject = new GameObject(this.gameObject.name + "_pu");
    NetworkPositionUpdateDebug positionUpdateDebug = gameObject.AddComponent<NetworkPositionUpdateDebug>();
    positionUpdateDebug.transform.position = pos;
    positionUpdateDebug.Time = (float) time;
    positionUpdateDebug.LastMovementDirection = lastMovementDirection;
    positionUpdateDebug.ChangeCount = changeCount;
  }

  private bool ProcessAndCheckForTeleport(int lastRelativeTeleportTick)
  {
    bool isNewTeleport = false;
    // Only a strictly higher tick counts as new. With 5 processed, 5 again returns false and 7
    // returns true and becomes the new mark, so a repeated snapshot does not replay a teleport.
    if (lastRelativeTeleportTick > this.lastRelativeTickOfProcessedTeleport)
    {
      this.lastRelativeTickOfProcessedTeleport = lastRelativeTeleportTick;
      isNewTeleport = true;
    }
    return isNewTeleport;
  }

  public void UpdateBody(Body body, bool force)
  {
    // Every value from this snapshot is stamped with the time its tick started.
    double timeGameOnTickStart = GameTime.Instance.TimeGameOnTickStart;
    this.SpawnPositionUpdateDebug(body.PositionChangeCounter, InGameUnits.InGameToUnity(body.Position, 0.0f), timeGameOnTickStart, InGameUnits.InGameToUnity(body.Velocity.NormalizeOrZero, 0.0f));
    Vector3 velocity = InGameUnits.InGameToUnity(body.Velocity, 0.0f);
    // A body that cannot move is recorded with zero velocity, whatever the server reports.
    if (body.IsUnableToMove)
      velocity = Vector3.zero;
    // The teleport check runs as an argument, so the stored tick is updated before Set runs.
    this.remotePosition.Set(body.PositionChangeCounter, timeGameOnTickStart, InGameUnits.InGameToUnity(body.Position, 0.0f), velocity, this.ProcessAndCheckForTeleport(body.LastRelativeTeleportTickMod));
    this.bodyState.HealthReg = body.HealthReg;
    this.bodyState.EnergyReg = body.EnergyReg;
    this.bodyState.DeterminationCurrent = body.DeterminationCurrent.Value;
    this.bodyState.MeshScale = body.MeshScale;
    this.bodyState.FullBodyOverrideAnimationState = body.FullBodyOverrideAnimationState;
    this.bodyState.Progress = body.Progress;
    this.bodyState.ViewAt = InGameUnits.InGameToUnity(body.LookAt, 0.0f);
    this.bodyState.BaseMaxSpeed = body.BaseMaxSpeed;
    this.bodyState.CurrentMaxSpeed = body.CurrentMaxSpeed;
    Vector3 direction = InGameUnits.InGameToUnity(body.Velocity.NormalizeOrZero, 0.0f);
    // This uses the speed assigned just above, so these two lines must stay in this order.
    this.bodyState.Movement = this.bodyState.CurrentMaxSpeed >= this.VelocityMovementThreshold ? direction.normalized : Vector3.zero;
    this.bodyState.IsDead = body.IsDead;
    this.bodyState.IsHidden = body.IsHidden;
    this.bodyState.UpdateClanFriendEnemyFlags(body.ClanId);
    this.bodyState.SecondsUntilDeterminationImmunityEnds = body.SecondsUntilDeterminationImmunityEnds;
    this.bodyState.IsCCImmunityActive = body.IsCCImmunityActive;
    this.bodyState.IsNotAbleToMove = body.IsUnableToMove;
    this.bodyState.IsSpectator = body.IsSpectator;
    this.bodyState.IsNpc = body.IsNpc;
    this.bodyState.IsInSameParty = body.IsInSameParty;
    this.bodyState.IncomingEntityIdLinks = body.IncomingEntityIdLinks;
    this.bodyState.OutgoingEntityIdLinks = body.OutgoingEntityIdLinks;
    this.bodyState.IncomingEntityIdLinkAssets = body.IncomingEntityIdLinkAssets;
    this.bodyState.OutgoingEntityIdLinkAssets = body.OutgoingEntityIdLinkAssets;
    this.bodyState.Pet = body.Pet;
    this.bodyState.ThirstStartGameTime = body.ThirstStartGameTime;
    this.bodyState.ThirstUntilGameTime = body.ThirstUntilGameTime;
    if (this.capsuleCollider != null)
      this.capsuleCollider.radius = body.Radius;
    this.bodyState.CharacterName = body.Name;
    this.bodyState.Health = body.Health;
    this.bodyState.Energy = body.Energy;
    // A body without a skill belt sets SkillsStatus to null.
    this.bodyState.SkillsStatus = body.SkillBelt != null ? body.SkillBelt.Skills : (List<SkillCastStatus>) null;
    this.bodyState.Armor = body.Armor;
    this.bodyState.Weapon = body.Weapon;
    this.bodyState.OtherAssetOverride = body.OtherAssetOverride;
  }

  private void OnEnable()
  {
    // The capsule collider is switched on and off with this component, including when Start
    // disables it.
    if (this.capsuleCollider == null)
      return;
    this.capsuleCollider.enabled = true;
  }

  private void OnDisable()
  {
    if (this.capsuleCollider == null)
      return;
    this.capsuleCollider.enabled = false;
  }
}
