/*
 * Drives the locally controlled player body each frame: it reads input, predicts movement through
 * the CharacterController and a grid-based terrain pass, and reconciles that prediction with
 * server data. Update adds each frame's actual movement into currentMovement. At most once per
 * InputSendTimeout, SendInputs marks the sequence number in localPosition, sends the packet and
 * resets the accumulated movement. Server data arrives through UpdateBody, whose full snapshots
 * can reinitialise the local position, and through AckInput, whose per-sequence acknowledgements
 * correct localPosition and refresh the skill slot flags. AssignControlledBody must run before
 * Update does any movement or sync work, and DeAssignControlledBody hands the body back to network
 * control.
 */
using System.Collections.Generic;
using System.Linq;
using TalGameCommon.Data;
using UnityEngine;
using log4net;
using MireVio;
using TalGameCommon.Data.Core;

/// <summary>
/// Unity adds these components when they are missing, so the GetComponent calls in Awake find them.
/// </summary>
[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(InputReader))]
public class LocalControlled : UKUnitySingletonManuallyCreated<LocalControlled>
{
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(LocalControlled));

    /// <summary>
    /// Combines a local value, set every frame in Update from skill casting, with a remote value
    /// from UpdateBody and AckInput; its Value decides whether input movement is executed, and
    /// LocalValueDominantBool defines how the two combine.
    /// </summary>
    [System.NonSerialized]
    public LocalValueDominantBool localIsUnableToMove = new LocalValueDominantBool(true, false);

    /// <summary>
    /// One castable flag per skill slot, rewritten and broadcast to the UI on every AckInput; Awake
    /// fixes the number of slots.
    /// </summary>
    [System.NonSerialized]
    public List<bool> canCasts = new List<bool>();

    /// <summary>
    /// One toggled flag per skill slot, filled from the server acknowledgement in AckInput and
    /// copied into the body's skill status.
    /// </summary>
    [System.NonSerialized]
    public List<bool> isToggled = new List<bool>();

    /// <summary>
    /// Moved to the latest server position in UpdateBody; the standing resync and hard-reset
    /// distance checks there read it directly.
    /// </summary>
    public Transform ServerPositionMarker;
    /// <summary>
    /// Shows localPosition.Value at the end of each Update.
    /// </summary>
    public Transform LocalPositionMarker;
    public Transform ServerViewAtMarker;

    BodyGameObjectContainer bodyContainer;
    CharacterController characterController;
    InputReader inputReader;

    /// <summary>
    /// Copied from the server body in UpdateBody and multiplied into the input each frame; it stays
    /// 0, so no input movement happens, until the first body arrives.
    /// </summary>
    float currentMaxSpeed;
    /// <summary>
    /// Pending movement packet: Update adds to PositionChange and DeltaTime across frames, and
    /// SendInputs sends it, clears both sums and advances SeqNr.
    /// </summary>
    BodyMovement currentMovement;

    /// <summary>
    /// Used only to draw the server position gizmo.
    /// </summary>
    Vector3 lastServerPosition;

    /// <summary>
    /// True from AssignControlledBody until UpdateBody initialises the position; while true, Update
    /// sends no inputs.
    /// </summary>
    bool isPositionUndefined;

    float lastInputSendTime;

    /// <summary>
    /// When true, UpdateBody and AckInput return at once, so the body moves purely on local
    /// prediction; DevTools can flip it at runtime.
    /// </summary>
    public bool IgnoreNetwork;

    /// <summary>
    /// In Update, a transform at least this far from localPosition.Value snaps to it instead of
    /// blending; at the default 0 the comparison always holds, so it always snaps.
    /// </summary>
    public float HardSyncErrorDistanceThreshold;

    /// <summary>
    /// UpdateBody reinitialises everything when the transform is farther than this from the server
    /// position, e.g. more than 5 units.
    /// </summary>
    public float HardSyncErrorDistanceThresholdToNetworkPosition = 5f;
    /// <summary>
    /// With these defaults, standing still for over 3 seconds while more than 1 unit away from the
    /// server position forces a resync in UpdateBody.
    /// </summary>
    public float SyncFixStandingTimeout = 3f;
    public float SyncFixStandingRadius = 1f;

	/// <summary>
	/// Lerp factors applied each frame toward localPosition.Value; for example, 0.1 closes 10% of
	/// the remaining gap per frame.
	/// </summary>
	public float SoftSyncBlendFactorWhileStanding;
	public float SoftSyncBlendFactorWhileMoving;

	/// <summary>
	/// When set, the Y of the positions before and after movement is replaced by YForcedTo, so
	/// vertical drift never enters the measured movement, and the body object is placed at that
	/// height.
	/// </summary>
	public bool IsYForced;
	public float YForcedTo;

	/// <summary>
	/// Copied into localPosition at the start of every Update, so inspector edits take effect while
	/// playing.
	/// </summary>
	public float LocalPosition_ForceThreshold = 0.25f;
	public float LocalPosition_FlutterThreshold = 0.1f;
	public int LocalPosition_FlutterAcksTolerable = 3;

	public float AntiStickyEdgesAdditionalRadiusLocalAddStatic = 0f;
	public float AntiStickyEdgesAdditionalRadiusLocalAddDynamic;

    /// <summary>
    /// The global balancing value plus the local addition, or the local addition alone when no
    /// GlobalBalancing exists; the static radius sizes the grid collision box in Update.
    /// </summary>
    public float AntiStickyEdgesAdditionalRadiusStatic { get { return UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance == null ? AntiStickyEdgesAdditionalRadiusLocalAddStatic : UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.Balancing.AntiStickyEdgesAdditionalRadiusStatic + AntiStickyEdgesAdditionalRadiusLocalAddStatic; } }
    /// <summary>
    /// Same combination for the dynamic radius, which UpdateBody adds to the CharacterController
    /// radius.
    /// </summary>
    public float AntiStickyEdgesAdditionalRadiusDynamic { get { return UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance == null ? AntiStickyEdgesAdditionalRadiusLocalAddDynamic : UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.Balancing.AntiStickyEdgesAdditionalRadiusDynamic + AntiStickyEdgesAdditionalRadiusLocalAddDynamic; } }

	/// <summary>
	/// Minimum seconds between sends; 0.05 allows at most about 20 sends per second, fewer when
	/// frames are longer, because a send only happens inside an Update.
	/// </summary>
	public float InputSendTimeout = 0.05f;

	/// <summary>
	/// The body's capsule, taken in AssignControlledBody; Update disables it whenever it finds it
	/// enabled.
	/// </summary>
	private CapsuleCollider capsuleCollider;

    /// <summary>
    /// Predicted position history: Move adds predicted displacement, Mark records a sequence
    /// number, Ack applies a server position for a sequence number, and Init restarts it.
    /// </summary>
    public LocalValueVector3Smoothed localPosition = new LocalValueVector3Smoothed();

    /// <summary>
    /// Records how far each acknowledgement shifted localPosition.
    /// </summary>
    public UKMinMaxAvg Error = new UKMinMaxAvg(100);
    /// <summary>
    /// Records units moved per second, sampled by TrackSpeed.
    /// </summary>
    public UKMinMaxAvg Speed = new UKMinMaxAvg(100);

    /// <summary>
    /// Seconds without executed movement; Update resets it on any move, and UpdateBody resets it
    /// when it forces a resync.
    /// </summary>
    float TimeNotMoving = 0f;

    Vector3 lastSpeedPos;

    /// <summary>
    /// Replaces both lists with 13 false entries; AckInput walks exactly their Count, so this count
    /// sets how many slots it updates.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        characterController = GetComponent<CharacterController>();
        inputReader = GetComponent<InputReader>();

        canCasts = new List<bool>();
        isToggled = new List<bool>();

        for (var i = 0; i < 13; ++i)
        {
            canCasts.Add(false);
            isToggled.Add(false);
        }
    }

    void Start()
    {
        // TrackSpeed runs every second after a one-second delay, so each sampled distance is a
        // per-second speed.
        InvokeRepeating("TrackSpeed", 1f, 1f);

        if (DevTools.Instance != null)
        {
            DevTools.Instance.RegisterToggle("ignore network", IgnoreNetwork, gameObject, v => { IgnoreNetwork = v; });
        }

        // Turning the controller off makes Update move with a plain Translate and no terrain
        // collision.
        UKMessenger.AddListener("localcollision.toggle", gameObject, () => { characterController.enabled = !characterController.enabled; });

        RegisterSpectatorDevToolCommands();
    }

    /// <summary>
    /// Registers dev commands that pass console commands to the game state; it does nothing when
    /// DevTools is absent.
    /// </summary>
    private void RegisterSpectatorDevToolCommands()
    {
        if (DevTools.Instance == null)
        {
            return;
        }

        DevTools.Instance.RegisterCommand("spectator on", gameObject, () => { PrilaRia.InGameState.Instance.DeferredSendConsoleCommand(PrilaRia.Game.Instance, "cmd spec_on"); });
        DevTools.Instance.RegisterCommand("spectator off", gameObject, () => { PrilaRia.InGameState.Instance.DeferredSendConsoleCommand(PrilaRia.Game.Instance, "cmd spec_off"); });
        DevTools.Instance.RegisterCommand("speed 5", gameObject, () => { PrilaRia.InGameState.Instance.DeferredSendConsoleCommand(PrilaRia.Game.Instance, "admin_speed 5"); });
        DevTools.Instance.RegisterCommand("speed 10", gameObject, () => { PrilaRia.InGameState.Instance.DeferredSendConsoleCommand(PrilaRia.Game.Instance, "admin_speed 10"); });
        DevTools.Instance.RegisterCommand("speed 15", gameObject, () => { PrilaRia.InGameState.Instance.DeferredSendConsoleCommand(PrilaRia.Game.Instance, "admin_speed 15"); });

        DevTools.Instance.RegisterCommand("toggle mousecursor", gameObject, () => { UKMessenger.Broadcast("mousecursor.toggle"); });
    }

    private void TrackSpeed()
    {
        // Because TrackSpeed runs once per second, this distance is in units per second.
        float speedByDistance = Vector3.Distance(lastSpeedPos, CachedTransform.position);
        Speed.Add(speedByDistance);
        lastSpeedPos = CachedTransform.position;
    }

    void FixedUpdate()
    {

    }

    /// <summary>
    /// Last teleport marker seen from the server; it starts at 0, so a first body reporting 0 does
    /// not count as a teleport.
    /// </summary>
    private short lastRelativeTickOfProcessedTeleportMod = 0;
    /// <summary>
    /// Any change in the server's marker counts as exactly one teleport and is stored: 0 then 5
    /// returns true, and a repeated 5 returns false.
    /// </summary>
    bool ProcessAndCheckForTeleport(short lastRelativeTeleportTickMod)
    {
        var isTeleport = false;
        if (lastRelativeTeleportTickMod != lastRelativeTickOfProcessedTeleportMod)
        {
            lastRelativeTickOfProcessedTeleportMod = lastRelativeTeleportTickMod;
            isTeleport = true;
        }
        return isTeleport;
    }

    /// <summary>
    /// Per-frame prediction: it syncs the transform toward localPosition, executes input movement
    /// with collision, adds the real displacement to the pending packet, sends inputs when due, and
    /// pushes UI values.
    /// </summary>
    void Update()
    {
        // we need to temporarily disable capsule collision; there's a lot of annoying collisions between players in melees
        if (capsuleCollider != null && capsuleCollider.enabled == true)
        {
            capsuleCollider.enabled = false;
        }

        localPosition.ForceThreshold = LocalPosition_ForceThreshold;
        localPosition.FlutterThreshold = LocalPosition_FlutterThreshold;
        localPosition.FlutterAcksTolerable = LocalPosition_FlutterAcksTolerable;

        // Without an assigned body that has a live object and state, nothing below runs.
        if (bodyContainer != null && bodyContainer.GameObject != null && bodyContainer.BodyState != null)
        {
            var local = bodyContainer.BodyState;

            var inputSpectator = local.IsSpectator;

            var input = inputReader.GetInput();

            if (inputSpectator)
            {
                // Spectator handling may rewrite input.Movement through the ref parameter before
                // speed is applied.
                SpectatorInputAndMovement(ref input);
            }

            if (local.IsDead)
            {
                // dead person cannot move
                input.Movement = new Vector3(0f, 0f, 0f);
            }

            // The local part comes from the input reader's casting state; Value then also weighs
            // the server's last report.
            localIsUnableToMove.LocalValue = inputReader.IsCastingAMovementBlockingSkill;
            // if the player is allowed, set the movement according to inputs
            bool actuallyMoving = !localIsUnableToMove.Value;
            float executedInputSpeed = actuallyMoving ? currentMaxSpeed : 0;
            // Normalising ignores stick strength: at speed 6 and a 0.02 s frame, any nonzero input
            // moves 0.12 units, while a zero vector stays zero.
            var executedInputMovementThisTick = input.Movement.normalized * Time.deltaTime * executedInputSpeed;

            bool move = executedInputMovementThisTick.sqrMagnitude > float.Epsilon;

            if (move)
            {
                TimeNotMoving = 0f;
            } else
            {
                TimeNotMoving += Time.deltaTime;
            }
            
            // The transform is pulled toward the corrected prediction before this frame's
            // movement, so acknowledgement corrections show up gradually unless the gap is large.
            if (Vector3.Distance(CachedTransform.position, localPosition.Value) >= HardSyncErrorDistanceThreshold)
            {
                CachedTransform.position = localPosition.Value;
            }
            else
            {
                CachedTransform.position = Vector3.Lerp(CachedTransform.position, localPosition.Value, (move ? SoftSyncBlendFactorWhileMoving : SoftSyncBlendFactorWhileStanding));
            }

            // Captured after the sync step, so only this frame's movement is measured from here.
            var beforeMovement = CachedTransform.position;

			if (IsYForced)
			{
				beforeMovement = beforeMovement.SetY(YForcedTo);
			}

            Vector3 actualMovementThisTick;
            Vec2 actualMovementThisTickVec2;
            BodyGameObjectContainer localNearestTarget;
            var bodyState = local;

            // Spectators, and players with the controller disabled, move by Translate without any
            // collision.
            if (!inputSpectator && characterController.enabled)
            {
                characterController.Move(executedInputMovementThisTick);

                var afterMovement = CachedTransform.position;

                // What the CharacterController actually moved, which can differ from the input
                // after sliding or blocking.
                var mAfterMovement = afterMovement - beforeMovement;

                var b = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.Balancing;
                var grid = (MapCurrent.Instance != null) ? MapCurrent.Instance.GridCollision : null;
                // The grid pass runs only when something moved and both balancing and a collision
                // grid exist.
                if (mAfterMovement.sqrMagnitude > 0 && b != null && grid != null)
                {
                    var charRadius = characterRadius + AntiStickyEdgesAdditionalRadiusStatic;
                    Rect2 charRect = new Rect2(InGameUnits.UnityToInGame(beforeMovement), Vec2.One * charRadius * b.FarseerStaticCollisionBoxFactor);
                    var originalPlayerMRel = InGameUnits.UnityToInGame(-executedInputMovementThisTick);
                    bool playSlideSfx = false;

                    // The controller's displacement is replayed in about four steps per largest
                    // grid cell, capped by balancing: moving 0.5 with CellSizeMax 1 gives ceil(2)
                    // = 2 steps.
                    int maxSteps = Mathf.Min(Mathf.CeilToInt(mAfterMovement.magnitude / grid.CellSizeMax * 4f), b.FarseerStaticCollisionMaxResolveSteps);
                    var stepM = InGameUnits.UnityToInGame(mAfterMovement / maxSteps);

                    for (int step = 0; step < maxSteps; ++step)
                    {
                        charRect.Center = charRect.Center + stepM;
                        // Each step is pushed out of terrain before the next, so fast movement
                        // cannot skip past thin terrain cells.
                        var resolveCollision = grid.ResolveCollision(charRect, GridTags.Terrain, originalPlayerMRel, false, ref playSlideSfx);
                        charRect.Center = charRect.Center + resolveCollision;
                    }

                    // The grid result overrides the CharacterController's final position.
                    transform.position = InGameUnits.InGameToUnity(charRect.Center);
                }
            }
            else
            {
                transform.Translate(executedInputMovementThisTick);
            }

			var afterTransformPosition = CachedTransform.position;

			if (IsYForced)
			{
				afterTransformPosition = afterTransformPosition.SetY(YForcedTo);
			}

			// The real displacement after collision, not the input, feeds the prediction and the
			// packet.
			actualMovementThisTick = afterTransformPosition - beforeMovement;

            localPosition.Move(actualMovementThisTick);
            
            actualMovementThisTickVec2 = InGameUnits.UnityToInGame(actualMovementThisTick);

            // Summed across frames until SendInputs clears them, so one packet covers every frame
            // since the last send.
            currentMovement.PositionChange += actualMovementThisTickVec2;
            currentMovement.DeltaTime += Time.deltaTime;

            currentMovement.PositionAfterChange = InGameUnits.UnityToInGame(afterTransformPosition);

            // Unlike bodyState.Movement, this direction is neither normalised nor zeroed while
            // movement is blocked.
            currentMovement.LastMovementDirection = InGameUnits.UnityToInGame(input.Movement);

            // Set target id
            localNearestTarget = UKUnitySingletonManuallyCreated<BodyManager>.Instance.FindNearestByPosition(input.ViewAt);
            if (localNearestTarget != null)
            {
                currentMovement.PreferredTargetEntityId = localNearestTarget.MostRecentBodyData.Id;
            }

            // The visible body object follows the controller to the same position.
            bodyContainer.GameObject.transform.position = afterTransformPosition;

			// The body state shows no movement while blocked, even when input is held.
			bodyState.Movement = actuallyMoving ? input.Movement.normalized : Vector3.zero;
            bodyState.ViewAt = input.ViewAt;

            currentMovement.LookAt = InGameUnits.UnityToInGame(input.ViewAt);

            // No inputs are sent until UpdateBody has defined a position, and then at most once
            // per InputSendTimeout.
            if (!isPositionUndefined && (Time.time - lastInputSendTime >= InputSendTimeout))
            {
                lastInputSendTime = Time.time;
                SendInputs();
            }
            
            // update values for ui
            UKMessenger.Broadcast("ui.health", bodyState.Health.Value, bodyState.Health.Max);
            UKMessenger.Broadcast("ui.energy", bodyState.Energy.Value, bodyState.Energy.Max);
            UKMessenger.Broadcast("ui.reg_health", bodyState.HealthReg);
            UKMessenger.Broadcast("ui.reg_energy", bodyState.EnergyReg);
            UKMessenger.Broadcast("ui.determination", bodyState.DeterminationCurrent);
            UKMessenger.Broadcast("ui.progress", bodyState.Progress);

            LocalPositionMarker.position = localPosition.Value;
        }
    }

    /// <summary>
    /// Entity being followed; 0 means none.
    /// </summary>
    int spectatorFollowId;
    /// <summary>
    /// Real-time stamp that limits teleport requests to one per second.
    /// </summary>
    float spectatorLastTeleport;
    public string SpectatorInfoText;

    /// <summary>
    /// Ten slots, filled by Ctrl plus a digit key and recalled by the digit alone.
    /// </summary>
    int[] spectatorBookmarks = new int[10];

    /// <summary>
    /// Spectator controls: keys, bookmarks and middle-mouse panning can all replace input.Movement
    /// through the ref parameter, and following an entity overrides them all.
    /// </summary>
    private void SpectatorInputAndMovement(ref InputData input)
    {
        // Stick or key movement above about 0.32 in length stops following, as do Shift+T, Q and
        // E.
        bool cancel = input.Movement.sqrMagnitude > 0.1f;

        if (Input.GetKeyDown(KeyCode.T) && Input.GetKey(KeyCode.LeftShift))
        {
            cancel = true;
        }

        if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.E))
        {
            cancel = true;
        }

        if (cancel)
        {
            spectatorFollowId = 0;
        }

        // Built before this frame's key handling, so it reflects the previous follow state.
        SpectatorInfoText = (spectatorFollowId > 0) ? string.Format("Following {0}", DataServiceEntityName.GetName(spectatorFollowId)) : "";

        // Entity under the raycast, or 0 when none; F and Ctrl-bookmarking use it.
        int nearestEntityId = 0;
        if (RaycastToEntity.Instance != null && RaycastToEntity.Instance.UnfilteredNearestEntityInfo)
        {
            nearestEntityId = RaycastToEntity.Instance.UnfilteredNearestEntityInfo.EntityId;
        }

        // cmd via keys
        if (Input.GetKeyDown(KeyCode.Q))
        {
            PrilaRia.InGameState.Instance.DeferredSendConsoleCommand(PrilaRia.Game.Instance, "spectator_next -1");
        }
        if (Input.GetKeyDown(KeyCode.E))
        {
            PrilaRia.InGameState.Instance.DeferredSendConsoleCommand(PrilaRia.Game.Instance, "spectator_next 1");
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            spectatorFollowId = nearestEntityId;
        }

        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.M))
        {
            UKMessenger.Broadcast("mousecursor.toggle");
        }

        // Later checks overwrite earlier ones, so pressing 1 and 0 in the same frame selects slot
        // 9.
        int bookmarkSlot = -1;
        if (Input.GetKeyDown(KeyCode.Alpha1)) bookmarkSlot = 0;
        if (Input.GetKeyDown(KeyCode.Alpha2)) bookmarkSlot = 1;
        if (Input.GetKeyDown(KeyCode.Alpha3)) bookmarkSlot = 2;
        if (Input.GetKeyDown(KeyCode.Alpha4)) bookmarkSlot = 3;
        if (Input.GetKeyDown(KeyCode.Alpha5)) bookmarkSlot = 4;
        if (Input.GetKeyDown(KeyCode.Alpha6)) bookmarkSlot = 5;
        if (Input.GetKeyDown(KeyCode.Alpha7)) bookmarkSlot = 6;
        if (Input.GetKeyDown(KeyCode.Alpha8)) bookmarkSlot = 7;
        if (Input.GetKeyDown(KeyCode.Alpha9)) bookmarkSlot = 8;
        if (Input.GetKeyDown(KeyCode.Alpha0)) bookmarkSlot = 9;
        // An unset slot holds 0, so recalling it stops following.
        if (bookmarkSlot >= 0 && Input.GetKey(KeyCode.LeftControl))
        {
            UKMessenger.Broadcast("ev.system_msg", string.Format("Bookmarked slot {0} with {1}", bookmarkSlot, DataServiceEntityName.GetName(spectatorFollowId)));
            spectatorBookmarks[bookmarkSlot] = nearestEntityId;
        }
        if (bookmarkSlot >= 0 && !Input.GetKey(KeyCode.LeftControl))
        {
            spectatorFollowId = spectatorBookmarks[bookmarkSlot];
        }


        // mouse move
        if (Input.GetMouseButton(2))
        {
            // Pans by offset from screen centre over half the larger screen side: on 1920×1080,
            // mouse at (1440,540) gives (0.5,0), and the corner (1920,1080) gives about (1,0.56),
            // which is normalised to length 1.
            float maxMouseDist = Mathf.Max(Screen.width, Screen.height) / 2f;
            var fullSize = new Vector2(Screen.width, Screen.height);
            var paramM = (Input.mousePosition.SwizzleXY() - fullSize / 2) / maxMouseDist;
            if (paramM.magnitude > 1)
            {
                paramM = paramM.normalized;
            }
            input.Movement = paramM.SwizzleX0Y();
        }

        if (spectatorFollowId > 0 && UKUnitySingletonManuallyCreated<BodyManager>.Instance != null)
        {
            var spectatorBGC = UKUnitySingletonManuallyCreated<BodyManager>.Instance.FindByEntityId(spectatorFollowId);

            // When the target is not loaded locally, a teleport to it is requested instead.
            if (spectatorBGC == null)
            {
                // if cant find player, teleport to that player

                if (Time.realtimeSinceStartup - spectatorLastTeleport > 1f)
                {
					spectatorLastTeleport = Time.realtimeSinceStartup;

					PrilaRia.InGameState.Instance.DeferredSendConsoleCommand(PrilaRia.Game.Instance, "teleport_to " + spectatorFollowId.ToString());
                }
            }
            else
            {
                var spectatorMDelta = spectatorBGC.GameObject.transform.position - transform.position;
                // Stops within 1 unit and otherwise heads straight at the target; Update
                // normalises this, so it moves at full speed.
                if (spectatorMDelta.magnitude > 1f)
                {
                    input.Movement = spectatorMDelta.normalized;
                }
                else
                {
                    input.Movement = Vector3.zero;
                }
            }
        }
    }

    /// <summary>
    /// Order matters: a restart first re-inits the history at the current SeqNr, Mark then records
    /// that number, and the packet is sent before sums are cleared and SeqNr advances, so every
    /// packet carries a new number.
    /// </summary>
    private void SendInputs()
    {
        if (currentMovement.RestartSequenceNr)
        {
            localPosition.Init(currentMovement.SeqNr, localPosition.Value);
        }
        localPosition.Mark(currentMovement.SeqNr);

        PrilaRia.InGameState.Instance.SendBodyMovement(PrilaRia.Game.Instance, currentMovement);

        Debug.DrawLine(bodyContainer.BodyState.ViewAt, bodyContainer.BodyState.ViewAt + Vector3.up * 2f, Color.blue, 0.05f);

        currentMovement.PositionChange = Vec2.Zero;
        currentMovement.DeltaTime = 0;
        currentMovement.SeqNr++;
        // The restart flag travels with exactly one packet after each assign or resync.
        currentMovement.RestartSequenceNr = false;
    }

    /// <summary>
    /// Takes over a body: it stops network-driven movement, resets the packet to SeqNr 1 with a
    /// restart, and feeds the latest body into UpdateBody, whose init path runs because the
    /// position is still undefined.
    /// </summary>
    public void AssignControlledBody(double gameTime, BodyGameObjectContainer bodyContainer)
    {
        log.Info("assign body");

        this.bodyContainer = bodyContainer;

        this.bodyContainer.NetworkControlled.enabled = false;

        // Kept so Update can keep the body's capsule disabled.
        capsuleCollider = bodyContainer.BodyState.GetComponent<CapsuleCollider>();
        
        isPositionUndefined = true;

        currentMovement.PositionChange = Vec2.Zero;
        currentMovement.DeltaTime = 0f;
        currentMovement.SeqNr = 1;
        currentMovement.RestartSequenceNr = true;

        UpdateBody(bodyContainer.MostRecentBodyData);

        bodyContainer.BodyState.gameObject.SendMessage("OnLocalControlledStart");

        // Both sides start unblocked until the server reports otherwise.
        localIsUnableToMove.BothValues = false;

		if (bodyContainer.MostRecentBodyData.Progress != null)
		{
			Tracking.TrackEvent("game", "player", "level", bodyContainer.MostRecentBodyData.Progress.Level);
		}

		Tracking.TrackEvent("game", "player", "clan", bodyContainer.MostRecentBodyData.ClanId > 0 ? 1f : 0f);

		if (DataServiceDataStore.Instance != null)
		{
			// Asynchronous; it tracks the stored count, or 0 when the lookup fails.
			DataServiceDataStore.Instance.GetValue("clan", "judgement.your_settlement_count")
			    .Done(v => { Tracking.TrackEvent("game", "player", "settlements", v.AsInteger()); })
			    .Fail(() => { Tracking.TrackEvent("game", "player", "settlements", 0f); });
		}

		UKMessenger.Broadcast("local_controlled.assigned", bodyContainer.MostRecentBodyData);
    }

    /// <summary>
    /// Server body radius from UpdateBody, used for the grid collision box; 0 before the first
    /// body.
    /// </summary>
    float characterRadius = 0;

    /// <summary>
    /// Applies a server snapshot: it decides whether to reinitialise the predicted position, then
    /// copies server fields into the local body state and pushes the skill slots to the UI.
    /// </summary>
    public void UpdateBody(TalGameCommon.Data.Body body)
    {
        if (IgnoreNetwork)
        {
            return;
        }
        
        if (bodyContainer != null) // this happens sometimes, maybe it's uncontrolled
        {
            var gameState = bodyContainer.BodyState;

            // Checked on every snapshot, so the stored marker stays current even when no resync
            // follows.
            var isTeleport = ProcessAndCheckForTeleport(body.LastRelativeTeleportTickMod);

            if (ServerPositionMarker != null)
            {
                ServerPositionMarker.position = InGameUnits.InGameToUnity(body.Position);
            }

            if (ServerViewAtMarker != null)
            {
                ServerViewAtMarker.position = InGameUnits.InGameToUnity(body.LookAt);
            }

            // Used as the base of the re-initialised history; the next SendInputs then restarts it
            // at SeqNr 1 because RestartSequenceNr is set.
            var relTicks = UKUnitySingletonManuallyCreated<GameTime>.Instance.RelativeTicks;

			var forceSyncFix = false;

			if (TimeNotMoving > SyncFixStandingTimeout && Vector3.Distance(ServerPositionMarker.transform.position, CachedTransform.position) > SyncFixStandingRadius)
			{
				TimeNotMoving = 0f;
				forceSyncFix = true;
				if (log.IsInfoEnabled)
				{
					log.Info("force sync position");
				}
			}

			var localWorldException = Vector3.Distance(ServerPositionMarker.position, CachedTransform.position) > HardSyncErrorDistanceThresholdToNetworkPosition;

			if (localWorldException && log.IsInfoEnabled)
			{
				log.InfoFormat("hard position reset");
			}
			
			// Any of four reasons resets prediction: a large error, no position yet, a teleport,
			// or standing-still drift.
			if ((localWorldException || isPositionUndefined || isTeleport || forceSyncFix))
            {
                if (log.IsInfoEnabled)
                {
                    log.Info("initialise local position and stuff");
                }
                isPositionUndefined = false;
                localPosition.Init(relTicks, InGameUnits.InGameToUnity(body.Position));
                currentMovement.PositionChange = Vec2.Zero;
                currentMovement.DeltaTime = 0;
                currentMovement.PositionAfterChange = body.Position;
                currentMovement.SeqNr = 1;
                currentMovement.RestartSequenceNr = true;
                CachedTransform.position = localPosition.Value;
            }

            lastServerPosition = InGameUnits.InGameToUnity(body.Position);
            
            currentMaxSpeed = body.CurrentMaxSpeed;
            // Set the server side first so the combined Value written next includes it.
            localIsUnableToMove.RemoteValue = body.IsUnableToMove;
            gameState.IsNotAbleToMove = localIsUnableToMove.Value;
            gameState.IsDead = body.IsDead;
            gameState.CurrentMaxSpeed = body.CurrentMaxSpeed;
			// Out of lives only applies to bodies with limited lives, once none remain.
			gameState.IsOutOfLives = body.HasLimitedLives && !(body.LivesLeft > 0);
            characterRadius = body.Radius;
            // The controller uses the dynamic anti-sticky radius, and the grid pass uses the
            // static one.
            characterController.radius = characterRadius + AntiStickyEdgesAdditionalRadiusDynamic;
            gameState.CharacterName = body.Name;
            gameState.Health = body.Health;
            gameState.Energy = body.Energy;
            // Replaces the whole list, so cast and cooldown times predicted by TriggerSkillCast
            // are overwritten here.
            gameState.SkillsStatus = body.SkillBelt != null ? body.SkillBelt.Skills : null;
            gameState.BaseMaxSpeed = body.BaseMaxSpeed;
            gameState.HealthReg = body.HealthReg;
            gameState.EnergyReg = body.EnergyReg;
            gameState.DeterminationCurrent = body.DeterminationCurrent.Value;
            gameState.MeshScale = body.MeshScale;
            gameState.FullBodyOverrideAnimationState = body.FullBodyOverrideAnimationState;
            gameState.Progress = body.Progress;
            gameState.IsHidden = body.IsHidden;
            gameState.UpdateClanFriendEnemyFlags(body.ClanId);
            gameState.SecondsUntilDeterminationImmunityEnds = body.SecondsUntilDeterminationImmunityEnds;
            gameState.IsCCImmunityActive = body.IsCCImmunityActive;
            gameState.IsSpectator = body.IsSpectator;
            gameState.IsNpc = body.IsNpc;
            gameState.IsInSameParty = body.IsInSameParty;
            gameState.IncomingEntityIdLinks = body.IncomingEntityIdLinks;
            gameState.OutgoingEntityIdLinks = body.OutgoingEntityIdLinks;
            gameState.IncomingEntityIdLinkAssets = body.IncomingEntityIdLinkAssets;
            gameState.OutgoingEntityIdLinkAssets = body.OutgoingEntityIdLinkAssets;
			gameState.Pet = body.Pet;
            gameState.ThirstStartGameTime = body.ThirstStartGameTime;
            gameState.ThirstUntilGameTime = body.ThirstUntilGameTime;
			gameState.Armor = body.Armor;
			gameState.Weapon = body.Weapon;
			gameState.OtherAssetOverride = body.OtherAssetOverride;

			// special case --> reveal the local player to himself --> no transparency effect
			if (RevealerManager.Instance != null)
			{
				RevealerManager.Instance.RevealAll = false;
				RevealerManager.Instance.RevealBodyState = gameState;
			}

            if (body.SkillBelt != null && body.SkillBelt.Skills != null)
            {
                var balancing = UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.Balancing;

                // Slot numbers sent to the UI are 1-based, while AckInput broadcasts 0-based
                // indices.
                for (var i = 0; i < body.SkillBelt.Skills.Count; i++)
                {
                    var scs = body.SkillBelt.Skills[i];
                    var sd = Skills.Instance.GetById(scs.Id);

                    UKMessenger.Broadcast("ui.skillslot.set", new UIModelSkillSlot()
                    {
                        Number = i + 1,
                        Name = sd.Name,
                        Icon = sd.Icon,
                        Description = sd.DescriptionWithReplacements(scs.SkillPointsSpent, balancing.MaxSkillPointsPerSkill),
                        SkillId = sd.Id,
                        CooldownUntilGameTime = scs.CooldownUntilGameTime,
                        CastingUntilGameTime = scs.CastUntilGameTime,
                        CooldownStartGameTime = scs.CooldownStartGameTime,
                        CastStartGameTime = scs.CastStartGameTime,
                        IsCooldownFreezed = scs.IsCooldownFreezed,
                        Toggled = scs.IsToggled,
                    });
                }
            }
        }
    }

    /// <summary>
    /// Returns the body to network control. Safe to call when no body is assigned. Without announce
    /// no one hears of it, as when control passes straight to another body.
    /// </summary>
    public void DeAssignControlledBody(bool announce = true)
    {
        // Cleared before the body check, so Update stops touching the capsule even when no body is
        // assigned.
        capsuleCollider = null;
        if (bodyContainer != null)
        {
            if (bodyContainer.NetworkControlled != null)
            {
                bodyContainer.NetworkControlled.enabled = true;
            }
            // Pairs with the OnLocalControlledStart message sent in AssignControlledBody.
            bodyContainer.BodyState.gameObject.SendMessage("OnLocalControlledStop");
            bodyContainer = null;

            if (announce)
            {
                UKMessenger.Broadcast("local_controlled.deassigned");
            }
        }
    }

    /// <summary>
    /// Editor view: magenta marks the server position, blue the transform, red the predicted
    /// position, and grey spheres the history entries.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (bodyContainer != null && bodyContainer.BodyState != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(bodyContainer.BodyState.ViewAt, 0.1f);
        }

        Color sgc = Color.magenta;
        sgc.a = 0.5f;
        Gizmos.color = sgc;
        Gizmos.DrawSphere(lastServerPosition, 0.1f);

        sgc = Color.blue;
        sgc.a = 0.5f;
        Gizmos.color = sgc;
        Gizmos.DrawSphere(CachedTransform.position, 0.15f);

        sgc = Color.red;
        sgc.a = 0.5f;
        Gizmos.color = sgc;
        Gizmos.DrawSphere(localPosition.Value, 0.2f);

        var elist = localPosition.Enum().ToList();

        for (int i = 0; i < elist.Count; i++)
        {
            var mentry = elist[i];
            var mv = mentry.Value;
            var mseqnr = i;
            // Maps the index into 0 to 1: with three entries that gives 0, 0.5 and 1, so the first
            // is black and the last white.
            var param = UKMathHelper.MapIntoRange(mseqnr, 0, elist.Count - 1, 0, 1); // based on past "generations"
            var sgc2 = Color.Lerp(Color.black, Color.white, param); // has more ancient frames
            sgc2.a = 0.2f;
            Gizmos.color = sgc2;
            Gizmos.DrawSphere(mv, 0.1f);
        }
    }

    /// <summary>
    /// Applies a server acknowledgement: it corrects the prediction for that sequence number,
    /// refreshes the blocked state and the per-slot cast and toggle flags, and records how far the
    /// correction moved the position.
    /// </summary>
    public void AckInput(InputAck ia)
    {
        if (IgnoreNetwork)
        {
            return;
        }

        var localPositionBeforeAck = localPosition.Value;

        localPosition.Ack(ia.SeqNr, InGameUnits.InGameToUnity(ia.Position));
        localIsUnableToMove.RemoteValue = ia.IsUnableToMove;

        var bodyState = GetBodyState();
        var skillsStatus = (bodyState != null) ? bodyState.SkillsStatus : null;

        // Measured against the locally extrapolated game time, so it follows the predicted cast
        // times as well.
        bool localCastingASkill = (bodyState != null) && bodyState.IsCastingASkill(PrilaRia.Game.Instance.GameTimeLocalExtrapolated);
        
        for (int i = 0; i < canCasts.Count; i++)
        {
            var skill = (skillsStatus != null) && i >= 0 && i < skillsStatus.Count ? Skills.Instance.GetById(skillsStatus[i].Id) : null;

            var skillIsCancelingCast = (skill != null) && skill.IsCancelingCasts;

            // A slot is castable when the server allows it, or when a skill is being cast and this
            // slot's skill cancels casts.
            canCasts[i] = (localCastingASkill && skillIsCancelingCast) || ia.CanCast(i);
            UKMessenger.Broadcast("ui.skillslot.mark_available", i, canCasts[i]);
        }

        for (int i = 0; i < isToggled.Count; i++)
        {
            isToggled[i] = ia.IsToggled(i);
            if (skillsStatus != null && i < skillsStatus.Count)
            {
                // Written back so later readers of SkillsStatus see the acknowledged toggle state
                // before the next snapshot.
                skillsStatus[i].IsToggled = isToggled[i];
            }
            UKMessenger.Broadcast("ui.skillslot.mark_toggled", i, isToggled[i]);
        }

        var localPositionAfterAck = localPosition.Value;
        // The distance the acknowledgement moved the prediction; 0 means it matched the server.
        var err = Vector3.Distance(localPositionBeforeAck, localPositionAfterAck);
        Error.Add(err);
    }

    /// <summary>
    /// Returns null when no body is assigned.
    /// </summary>
    public BodyState GetBodyState()
    {
        if (bodyContainer != null)
        {
            return bodyContainer.BodyState;
        }
        return null;
    }

    public Body GetBody()
    {
        if (bodyContainer != null)
        {
            return bodyContainer.MostRecentBodyData;
        }
        return null;
    }

    /// <summary>
    /// Predicts the cast by writing start and end times into every status entry with this skill id
    /// before the server confirms, then tells the input reader.
    /// </summary>
    public void TriggerSkillCast(int skillId, double castUntilTime)
    {
        // "predict" local cast status immediately before confirmation
        if (bodyContainer != null && bodyContainer.BodyState != null)
        {
            var ss = bodyContainer.BodyState.SkillsStatus;

            if (ss != null)
            {
                for (int i = 0; i < ss.Count; i++)
                {
                    var s = ss[i];
                    if (s.Id == skillId)
                    {
                        s.CastStartGameTime = PrilaRia.Game.Instance.GameTimeLocalExtrapolated;
                        s.CastUntilGameTime = castUntilTime;
                    }
                }
            }
        }

        inputReader.NotifyStartCast(skillId, castUntilTime);
    }

    /// <summary>
    /// Same prediction for the cooldown that follows a finished cast.
    /// </summary>
    public void TriggerSkillCastFinished(int skillId, double cooldownUntilTime)
    {
        // "predict" local cast status immediately before confirmation
        if (bodyContainer != null && bodyContainer.BodyState != null)
        {
            var ss = bodyContainer.BodyState.SkillsStatus;

            if (ss != null)
            {
                for (int i = 0; i < ss.Count; i++)
                {
                    var s = ss[i];
                    if (s.Id == skillId)
                    {
                        s.CooldownStartGameTime = PrilaRia.Game.Instance.GameTimeLocalExtrapolated;
                        s.CooldownUntilGameTime = cooldownUntilTime;
                    }
                }
            }
        }

        inputReader.NotifyFinishCast();
    }

    /// <summary>
    /// Only forwards to the input reader; the skill statuses are left untouched.
    /// </summary>
    public void CancelSkillCast(bool wasInterrupted)
    {
        inputReader.NotifyCancelCast(wasInterrupted);
    }

    public void TriggerKo()
    {
        inputReader.NotifyDie();
    }
}
