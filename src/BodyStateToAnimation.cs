/*
 * Translates BodyState into Animator parameters each frame and routes skill animation names to
 * AnimationOverrideController. Update reads movement factors, speed, death, turning and idle
 * status, writes them as floats, bools and triggers, and picks layer weights from equipment and
 * movement unless they are forced. Skill animations arrive three ways: BodyCasting's
 * OnStartSkillAnimation and OnCancelSkillAnimation messages, BodyState's one-shot field, and the
 * full-body override state. Each name is resolved against AnimationInfoDb before being handed on.
 * A coroutine feeds the "random" float, and SetInitialState waits for a valid avatar before
 * restoring a dead or override pose.
 */
using System;
using UnityEngine;
using System.Collections;
using TalGameCommon;
using System.Linq;

/// <summary>
/// Body state to animation.
/// This component handles the mapping from body state (=gamedata) to an animation (as defined in MecAnim).
/// This class also manages memory being set in mecanim - for example visibility when casting. 
/// If a body accessory is animated separately, you can define its mapping to animations more explicitly
/// </summary>
[RequireComponent(typeof(BodyState))]
[RequireComponent(typeof(BodyCasting))]
[RequireComponent(typeof(EquipmentState))]
[RequireComponent(typeof(AnimationOverrideController))]
public class BodyStateToAnimation : MonoBehaviour {
    /// <summary>
    /// Damping times passed to Animator.SetFloat for "forward" and "right", so the blend values
    /// ease toward their targets instead of jumping.
    /// </summary>
    public float mecanimInterpolationF = 0.1f;
    public float mecanimInterpolationR = 0.1f;
    public TurnByBodyState MoveByBodyState;

    /// <summary>
    /// Reference speed for the "speedFactor" parameter. A value of 0 forces the factor to 0 rather
    /// than dividing by zero.
    /// </summary>
    public float NormalSpeed;
    public float RandomTimeout = 1f;
    /// <summary>
    /// Seconds of continuous idling before the "idleRare" trigger fires.
    /// </summary>
    public float TimeoutUntilIdle;
    public bool IsIdle;

    private BodyState bodyState;
    private BodyCasting bodyCasting;
    private EquipmentState equipmentState;

    private AnimationOverrideController animationOverrideController;
    /// <summary>
    /// Write-only: the assigned animator is handed to AnimationOverrideController, and all reads go
    /// through that controller.
    /// </summary>
    public Animator Animator
    {
        set
        {
            animationOverrideController.AssignAnimator(value);
        }
    }

    public AssetAnimationInfoDb AnimationInfoDb;

    public System.Collections.Generic.List<OnShotAnimation> OneShotAnimations;

    [Serializable]
    public class OnShotAnimation
    {
        public string Name;
        public string AnimatorTrigger;
    }

    /// <summary>
    /// Exact, case-sensitive match on Name. Returns null when the list is null, no entry matches,
    /// or the match has an empty trigger.
    /// </summary>
    private string FindAnimatorTriggerForOneShot(string name)
    {
        if (OneShotAnimations == null) return null;
        var one = OneShotAnimations.FirstOrDefault(it => it.Name == name);
        if (one != null && !string.IsNullOrEmpty(one.AnimatorTrigger))
        {
            return one.AnimatorTrigger;
        }
        return null;
    }

    /// <summary>
    /// Set after the turn triggers fire, so they are not re-fired every frame while the same turn
    /// lasts.
    /// </summary>
    bool turningTriggered;
    // Layers for hand/head animations. Can be overridden to alwys shop a certain look
    bool forcedLayerWeights;
    /// <summary>
    /// Used only while forcedLayerWeights is true.
    /// </summary>
    float forcedLayerWeight0 = 1f, forcedLayerWeight1 = 1f, forcedLayerWeight2 = 1f;
    

    /// <summary>
    /// Reset to Time.time on every non-idle frame and after each idleRare, so it marks the start of
    /// the current idle stretch.
    /// </summary>
    float idleSince;

    private void Awake()
    {
        bodyState = GetComponent<BodyState>();
        bodyCasting = GetComponent<BodyCasting>();
        equipmentState = GetComponent<EquipmentState>();
        animationOverrideController = GetComponent<AnimationOverrideController>();
    }

    private void Start()
    {
        StartCoroutine(CoSetRandom());
    }

    public string LastToggledFullBodyOverrideAnimationState;

    public bool HasLayerWeights;

    private void OnEnable()
    {
        // Clearing this makes the next Update see a difference and start a non-empty override
        // state again after the component is re-enabled.
        LastToggledFullBodyOverrideAnimationState = null;
    }

    /// <summary>
    /// Loops for as long as the coroutine runs and skips the write whenever the animator is not
    /// active, so a missing animator just delays the updates.
    /// </summary>
    IEnumerator CoSetRandom()
    {
        while (true)
        {
            if (IsAnimatorActive())
            {
                animationOverrideController.Animator.SetFloat("random", UnityEngine.Random.value);
            }
            yield return new WaitForSeconds(RandomTimeout);
        }
    }

    /// <summary>
    /// Each wait yields one frame. The checks go in order, so the avatar's isValid is only read
    /// once the animator and avatar exist.
    /// </summary>
    IEnumerator CoSetInitialState()
    {
        while (animationOverrideController.Animator == null)
        {
            yield return null;
        }

        while (animationOverrideController.Animator.avatar == null)
        {
            yield return null;
        }

        while (!animationOverrideController.Animator.avatar.isValid)
        {
            yield return null;
        }

        while (bodyState == null)
        {
            yield return null;
        }

        // so that other actions can settle
        yield return null;

        if (bodyState.IsDead)
        {
            // A dead body jumps straight into the static knocked-out state instead of playing a
            // transition.
            animationOverrideController.Animator.Play("KOStatic");
        }
        else
        {

            if (!string.IsNullOrEmpty(bodyState.FullBodyOverrideAnimationState))
            {
                // An override state already present at start is applied with an unbounded
                // duration.
                OnMiddleSkillAnimation(new BodyCasting.CastAnimationInfo
                {
                    Name = bodyState.FullBodyOverrideAnimationState,
                    Duration = float.MaxValue,
                    StartTime = Time.time
                });
            }
        }
    }

    /// <summary>
    /// Sets the state from gamedata (happens works automatically in the applicable case)
    /// </summary>
    public void SetInitialState()
    {
        StartCoroutine(CoSetInitialState());
    }

    private bool IsAnimatorActive()
    {
        if (animationOverrideController == null)
        {
            return false;
        }

        var animator = animationOverrideController.Animator;
        // Any missing or disabled piece in the chain makes Update skip the whole frame.
        if (animator == null || !animator.enabled || !animator.gameObject.activeSelf ||
             animator.avatar == null || !animator.avatar.isValid ||
            animator.runtimeAnimatorController == null ||
            !animator.gameObject.activeInHierarchy)
        {
            return false;
        }
        return true;
    }

    void Update()
    {
        if (!IsAnimatorActive() || bodyState == null || bodyCasting == null)
        {
            return;
        }

        var animator = animationOverrideController.Animator;
        // For example, CurrentSpeed 3 and NormalSpeed 6 give a factor of 0.5.
        var speedFactor = NormalSpeed != 0 ? bodyState.CurrentSpeed / NormalSpeed : 0;
 
        animator.SetFloat("speedFactor", speedFactor);

        float moveFacingForward = 0.0f, moveFacingRight = 0.0f;

        bool castAnimationRunning = bodyCasting.IsCastAnimationRunning;
        bool isMoving = bodyState.IsMoving;

        // forward/backward
        moveFacingForward = (bodyState.FactorForward > bodyState.FactorBackward)
            ? bodyState.FactorForward
            : -bodyState.FactorBackward;

        // BodyState rounds its factors to 0 or 1, and at most one of each pair is set, so each
        // axis ends up as −1, 0 or 1. Moving diagonally forward-left gives forward 1 and right −1.
        moveFacingRight = (bodyState.FactorRight > bodyState.FactorLeft)
            ? bodyState.FactorRight
            : -bodyState.FactorLeft;

        // IsMoving is also false when the body cannot move or its movement is tiny (sqrMagnitude
        // 0.1 or less), so leftover movement does not drive the walk blend.
        if (!isMoving)
        {
            moveFacingForward = 0;
            moveFacingRight = 0;
        }

        // Both axes are scaled by speed. Forward 1 at factor 0.5 targets 0.5, reached gradually
        // through the damping time.
        animator.SetFloat("forward", moveFacingForward * speedFactor, mecanimInterpolationF, Time.deltaTime);
        animator.SetFloat("right", moveFacingRight * speedFactor, mecanimInterpolationR, Time.deltaTime);

        animator.SetBool("dead", bodyState.IsDead);


        // Turning: turning animations are only supported with the move8 because they are purely
        // tied to specific situations where a player animation would look slightly.. awkward
        // if the player were to play just any other animation. To "merge" the animations evenly,
        // a turning animation is only played when the player isn't moving.
        bool isTurning = this.MoveByBodyState != null ? this.MoveByBodyState.IsTurning : false;

        // Layer weights are touched only when the flag is set and the animator has more than the
        // base layer.
        if (HasLayerWeights && animator.layerCount > 1)
        {
            // Forced weights from ForceLayerWeights win until NormalLayerWeights clears the flag.
            if (forcedLayerWeights)
            {
                animator.SetLayerWeight(0, forcedLayerWeight0);
                animator.SetLayerWeight(1, forcedLayerWeight1);
                animator.SetLayerWeight(2, forcedLayerWeight2);
            }
            else
            {
                // default layer weights (to-be discussed)
                if (!equipmentState.IsCarryingAWeapon)
                {
                    // Unarmed: only the base layer plays.
                    animator.SetLayerWeight(0, 1f);
                    animator.SetLayerWeight(1, 0);
                    animator.SetLayerWeight(2, 0);
                }
                else if (isMoving)
                {
                    animator.SetLayerWeight(0, 1f);
                    // Armed and moving: layer 1 is only half-blended in.
                    animator.SetLayerWeight(1, 0.5f);
                    animator.SetLayerWeight(2, 1f);
                }
                else
                {
                    // is carrying a weapon and not moving, no neck/head movement when shooting
                    animator.SetLayerWeight(0, 1f);
                    animator.SetLayerWeight(1, 1f);
                    animator.SetLayerWeight(2, 1f);
                }
            }
        }

        // is not moving & is turning
        if (!isMoving && !turningTriggered && isTurning)
        {
            // Fired once per standing turn, with a direction trigger chosen from TurnByBodyState.
            animator.SetTrigger("turnStarted");

            if (this.MoveByBodyState.IsTurningRight)
            {
                animator.SetTrigger("turnR");
            }
            else
            {
                animator.SetTrigger("turnL");
            }
            turningTriggered = true;
        }
        // is moving or is not turning
        else if ((turningTriggered && !isTurning) || isMoving)
        {
            // Re-arms the turn triggers for the next standing turn once the current one ends or
            // the body starts moving.
            turningTriggered = false;
        }

        // Idle only when the body is not moving, no BodyCasting cast is in its window, and the
        // override controller reports no skill animation.
        IsIdle = !isMoving & !castAnimationRunning && !animationOverrideController.IsSkillAnimatinRunning;
        if (!IsIdle)
        {
            idleSince = Time.time;
            animator.SetBool("isIdle", false);
        }
        else
        {
            animator.SetBool("isIdle", true);
        }

        // Because idleSince is refreshed on every non-idle frame, this fires only after
        // TimeoutUntilIdle seconds of unbroken idling and then repeats every TimeoutUntilIdle.
        // With 8, idling from t=20 fires just after 28, then after 36.
        if (Time.time - idleSince > TimeoutUntilIdle)
        {
            animator.SetTrigger("idleRare");
            idleSince = Time.time;
        }

        // One shot animation (from fear, etc.)
        if (bodyState != null && !string.IsNullOrEmpty(bodyState.OneShotAnimationToPlayNext))
        {
            var animName = bodyState.OneShotAnimationToPlayNext;
            // Cleared before playing, so each request starts exactly once. Duration 0 marks it as
            // a one-shot.
            bodyState.OneShotAnimationToPlayNext = null;
            OnStartSkillAnimation(new BodyCasting.CastAnimationInfo
            {
                Name = animName,
                Duration = 0,
                StartTime = Time.time
            });
        }

        // Reacts only to changes. For example, "sit" to "sleep" stops the old animation, starts
        // "sleep" with an unbounded duration and remembers it. A change to null or empty only
        // stops the old one.
        if (bodyState != null && LastToggledFullBodyOverrideAnimationState != bodyState.FullBodyOverrideAnimationState)
        {
            if (LastToggledFullBodyOverrideAnimationState != null)
                animationOverrideController.StopSkillAnimation();
            LastToggledFullBodyOverrideAnimationState = null;
            if (!string.IsNullOrEmpty(bodyState.FullBodyOverrideAnimationState))
            {
                OnStartSkillAnimation(new BodyCasting.CastAnimationInfo
                {
                    Name = bodyState.FullBodyOverrideAnimationState,
                    Duration = float.MaxValue,
                    StartTime = Time.time
                });
                LastToggledFullBodyOverrideAnimationState = bodyState.FullBodyOverrideAnimationState;
            }
        }

    }

    void OnCancelSkillAnimation()
    {
        // Receiver of the message BodyCasting sends when a cast is cancelled.
        animationOverrideController.CancelSkillAnimation();
    }

    void OnMiddleSkillAnimation(BodyCasting.CastAnimationInfo info)
    {
        // Lowercases the name and fills "#armor#" and "#weapon#" with the lowercased equipment
        // type names. "attack_#weapon#" with a weapon type Sword becomes "attack_sword". The
        // database names are lowercased too, so matching ignores case.
        var animName = info.Name.ToLower();
        animName = animName.Replace("#armor#", bodyState.Armor.Type.ToString().ToLower());
        animName = animName.Replace("#weapon#", bodyState.Weapon.Type.ToString().ToLower());

        var animationInfo = AnimationInfoDb.SkillAnimationInfos.FirstOrDefault(it => it.Name.ToLower() == animName);
        if (animationInfo != null)
        {
            animationOverrideController.MiddleSkillAnimation(animationInfo, info.Duration);
        }
        else
        {
            // An unknown name is only logged, and nothing is played.
            Debug.LogErrorFormat(gameObject, "missing animation: {0} ({1})", animName, info.Name);
        }
    }

    void OnStartSkillAnimation(BodyCasting.CastAnimationInfo info)
    {

        // Receiver of BodyCasting's start message, also called directly for one-shots and
        // overrides. An empty name does nothing.
        if (!string.IsNullOrEmpty(info.Name))
        {
            var animName = info.Name.ToLower();
            animName = animName.Replace("#armor#", bodyState.Armor.Type.ToString().ToLower());
            animName = animName.Replace("#weapon#", bodyState.Weapon.Type.ToString().ToLower());

            var animationInfo = AnimationInfoDb.SkillAnimationInfos.FirstOrDefault(it => it.Name.ToLower() == animName);
            if (animationInfo != null)
            {
                animationOverrideController.StartSkillAnimation(animationInfo, info.Duration);
            }
            else { 
                Debug.LogErrorFormat(gameObject, "missing animation: {0} / {1}", animName, info.Name);
            }
        }

    }

    /// <summary>
    /// Forces the layer weights in the anamator declared. This overrides jump, etc.
    /// </summary>
    /// <param name="layer0"></param>
    /// <param name="layer1"></param>
    /// <param name="layer2"></param>
    public void ForceLayerWeights(float layer0, float layer1, float layer2)
    {
        // Takes effect on the next Update, and only when HasLayerWeights is set and the animator
        // has more than one layer.
        this.forcedLayerWeights = true;
        this.forcedLayerWeight0 = layer0;
        this.forcedLayerWeight1 = layer1;
        this.forcedLayerWeight2 = layer2;
    }

    /// <summary>
    /// Resets the layer weights to what they are usually set to
    /// </summary>
    public void NormalLayerWeights()
    {
        // The next Update goes back to the equipment- and movement-based defaults.
        this.forcedLayerWeights = false;
    }
}
