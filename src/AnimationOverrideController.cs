using System;
using System.Collections;
using System.Collections.Generic;
using TalGameCommon.Data;
using UnityEngine;

public class AnimatorControllerUtils {
    public struct AnimationParam
    {
        public int NameHash;
        public AnimatorControllerParameterType Type;
        public float ValueFloat;
        public bool ValueBool;
        public int ValueInt;
    }
    public struct AnimationParams
    {
        public AnimationParam[] Params;
    }

    /// <summary>
    /// Captures float, bool and int parameters by hash; triggers are not kept.
    /// </summary>
    public static AnimationParams SaveParams(Animator Animator)
    {
        List<AnimationParam> Params = new List<AnimationParam>();
        
        foreach (var Parameter in Animator.parameters)
        {
            switch (Parameter.type)
            {
                case AnimatorControllerParameterType.Float: 
                    Params.Add(new AnimationParam {NameHash = Parameter.nameHash,Type = Parameter.type, ValueFloat = Animator.GetFloat(Parameter.nameHash) });
                    break;
                case AnimatorControllerParameterType.Bool:
                    Params.Add(new AnimationParam { NameHash = Parameter.nameHash, Type = Parameter.type, ValueBool = Animator.GetBool(Parameter.nameHash) });
                    break;
                case AnimatorControllerParameterType.Int:
                    Params.Add(new AnimationParam { NameHash = Parameter.nameHash, Type = Parameter.type, ValueInt = Animator.GetInteger(Parameter.nameHash) });
                    break;
            }
        }

        return new AnimationParams { Params = Params.ToArray() };
    }
    public static void RestoreParams(Animator animator, AnimationParams p)
    {
        if (p.Params != null)
        {
            foreach (AnimationParam Param in p.Params)
            {
                switch (Param.Type)
                {
                    case AnimatorControllerParameterType.Float:
                        animator.SetFloat(Param.NameHash, Param.ValueFloat);
                        break;
                    case AnimatorControllerParameterType.Bool:
                        animator.SetBool(Param.NameHash, Param.ValueBool);
                        break;
                    case AnimatorControllerParameterType.Int:
                        animator.SetInteger(Param.NameHash, Param.ValueInt);
                        break;
                }
            }
        }
    }

    private AnimatorOverrideController GetNewAnimatorOverrideController (Animator animator, RuntimeAnimatorController originalRuntimeController)
    {
        AnimatorOverrideController newOverrideController = new AnimatorOverrideController();
        newOverrideController.runtimeAnimatorController = originalRuntimeController;
        var ps = SaveParams(animator);
        // Replacing the controller resets parameter values, so they are saved before and restored
        // after.
        animator.runtimeAnimatorController = newOverrideController;
        RestoreParams(animator, ps);
        return newOverrideController;
    }
}

public class HumanRigParams
{
    public const string ParamSkillFullTrigger = "skillFullBody";
    public const string ParamSkillHalfTrigger = "skillHalfBody";
    public const string ParamSkillExitTrigger = "skillExit";
    public const string ParamSkillCancelTrigger = "skillCancel";
    public const string ParamSkillNumber = "skillNumber";
    public const string ParamSkillType = "skillType";
    public const string ParamSkillSpeedMiddle = "skillSpeedMiddle";

    public const string OnDamage = "onDamage";
    public const string OnHeal = "onHeal";
}

public class AnimationOverrideControllerTestHelper : MonoBehaviour
{
	Animator animator;

	public bool IsCustomWeight;
	public float Weight0;
	public float Weight1;
	public float Weight2;

	void Awake ()
	{
		animator = this.GetComponentInChildren<Animator> ();
	}
	public void StartAnim (AssetSkillAnimationInfo info)
	{
		if (info.IsFullBody) SetLayerWeights (1, 0, 0);
		else SetLayerWeights (1, 1, 1);
	}
    void Update()
    {
	    if (IsCustomWeight) SetLayerWeights (Weight0, Weight1, Weight2);
    }
    public void StopAnim (AssetSkillAnimationInfo info)
	{
		SetLayerWeights (1, 1, 1);
	}
	void SetLayerWeights (float l0, float l1, float l2)
	{
		animator.SetLayerWeight (0, l0);
		animator.SetLayerWeight (1, l1);
		animator.SetLayerWeight (2, l2);
	}
	void EventFinishCast()
	{
	}
	void EventDisableUpperLayers ()
	{
	}
	void EventEnableUpperLayers ()
	{
	}
	void EventEnableIk ()
	{
	}
	void EventDisableIk ()
	{
	}
	void EventWeaponIntro ()
	{
	}
	void EventHideProjectile ()
	{
	}
	void EventWeaponOutro()
	{
	}
}
/// <summary>
/// Sets a parameter only if the assigned controller declares it, so clips without a parameter are
/// skipped quietly.
/// </summary>
public class AnimatorParameterHelper
{
    Animator animator;
    HashSet<string> parameterNamesSet = new HashSet<string>();

    /// <summary>
    /// The name set is a snapshot of the current controller; call again after the controller
    /// changes.
    /// </summary>
    public void Assign(Animator animator)
    {
        parameterNamesSet.Clear();
        foreach (AnimatorControllerParameter p in animator.parameters)
        {
            parameterNamesSet.Add(p.name);
        }
        this.animator = animator;
    }

    public void SetFloat(string key, float val)
    {
        if (animator != null && parameterNamesSet.Contains(key))
            animator.SetFloat(key, val);
    }

    public void SetInteger(string key, int val)
    {
        if (animator != null && parameterNamesSet.Contains(key))
            animator.SetInteger(key, val);
    }

    public void SetTrigger(string key)
    {
        if (animator != null && parameterNamesSet.Contains(key))
            animator.SetTrigger(key);
    }

    public void ResetTrigger(string key)
    {
        if (animator != null && parameterNamesSet.Contains(key))
            animator.ResetTrigger(key);
    }

    public void SetBool(string key, bool val)
    {
        if (animator != null && parameterNamesSet.Contains(key))
            animator.SetBool(key, val);
    }
}

public class AnimationOverrideController : MonoBehaviour
{
    public bool IsSkillAnimatinRunning { get { return isSkillAnimatinRunning; } }

    [NonSerialized, HideInInspector] public float InspectorDuration;

    public AssetAnimationInfoDb Animations;
    public Animator Animator;

    public float AnimTriggerThreshold_OnHeal = 10f;
    public float AnimTriggerThreshold_OnDamage = 10f;

    AnimatorParameterHelper animatorParameterHelper = new AnimatorParameterHelper();
    CharacterMeshObjectSetup setup;
    AnimationOverrideControllerTestHelper helper;
    WeaponAnimationOverrideController weaponController;

    void Awake ()
    {
        if (Animator != null)
        {
            this.AssignAnimator(Animator);
        }
	    helper = this.GetComponent<AnimationOverrideControllerTestHelper> ();
    }

    public void AssignAnimator(Animator animator)
    {
        animatorParameterHelper.Assign(animator);

        Animator = animator;

        setup = this.GetComponentInChildren<CharacterMeshObjectSetup>();
        weaponController = this.GetComponentInChildren<WeaponAnimationOverrideController>();
    }

    StoppableTimeout currentTimeout;
    bool isSkillAnimatinRunning;

    /// <summary>
    /// Runs one skill: resets parameters, fires the full or half trigger, waits for the timeout,
    /// then plays the cancel or exit outro and restores layers, IK and weapon.
    /// </summary>
    IEnumerator CoRunSkillAnimation (AssetSkillAnimationInfo info, StoppableTimeout timeout, float plannedDuration)
    {
	    isSkillAnimatinRunning = true;

        OnStartWeaponAnimation(info, plannedDuration);

	    if (info.IsWeaponHidden)
		    HideWeaponFromAnim ();

        if (helper != null) helper.StartAnim(info);

        bool hasCancel = info.ClipOutroCancel != null;

        animatorParameterHelper.ResetTrigger(HumanRigParams.ParamSkillFullTrigger);
        animatorParameterHelper.ResetTrigger(HumanRigParams.ParamSkillHalfTrigger);
        animatorParameterHelper.ResetTrigger(HumanRigParams.ParamSkillExitTrigger);
        animatorParameterHelper.ResetTrigger(HumanRigParams.ParamSkillCancelTrigger);
        animatorParameterHelper.SetInteger(HumanRigParams.ParamSkillNumber, 0);
        animatorParameterHelper.SetInteger(HumanRigParams.ParamSkillType, 0);
        animatorParameterHelper.SetFloat(HumanRigParams.ParamSkillSpeedMiddle, 1f);

        if (info.IsFullBody)
            Animator.gameObject.BroadcastMessage("EventDisableUpperLayers", SendMessageOptions.DontRequireReceiver);

        Animator.gameObject.BroadcastMessage("EventDisableIk", SendMessageOptions.DontRequireReceiver);

        float speedMiddle = info.SpeedMiddle;
        if (info.ClipIntro != null && info.ClipMiddle != null)
        {
            // Middle speed is fitted to the time left after the intro: with a 3s plan, a 1s intro
            // at speed 1 and a 4s middle clip, speed is 4 / 2 = 2.
            var middleTimePlanned = plannedDuration - (info.ClipIntro.length / info.SpeedIntro);
            // If the intro is longer than the plan the quotient is negative and clamps to 0; a
            // plan equal to the intro divides by zero.
            speedMiddle = Math.Max(0f, info.ClipMiddle.length / middleTimePlanned);
        }
        animatorParameterHelper.SetFloat(HumanRigParams.ParamSkillSpeedMiddle, speedMiddle);


        animatorParameterHelper.SetInteger(HumanRigParams.ParamSkillNumber, info.SkillNumber);
        animatorParameterHelper.SetInteger(HumanRigParams.ParamSkillType, info.SkillType);
        if (info.IsFullBody)
            animatorParameterHelper.SetTrigger(HumanRigParams.ParamSkillFullTrigger);
        else animatorParameterHelper.SetTrigger(HumanRigParams.ParamSkillHalfTrigger);


        while (timeout.IsRunning)
        {
            yield return null;
        }

        //End of cast => main anim is stopping => stop weapon anim
        OnStopWeaponAnimation();

        // Cancel outro plays only when such a clip exists; otherwise a canceled timeout also takes
        // the normal exit.
        if (hasCancel && timeout.WasCanceled)
        {
            animatorParameterHelper.SetTrigger(HumanRigParams.ParamSkillCancelTrigger);
            yield return new WaitForSeconds (info.ClipOutroCancel.length / info.SpeedOutroCancel);
        }
        else
        {
            animatorParameterHelper.SetTrigger(HumanRigParams.ParamSkillExitTrigger);

            if (info.ClipOutro != null)
                yield return new WaitForSeconds(info.ClipOutro.length / info.SpeedOutro);
        }

        if (info.IsFullBody)
            Animator.gameObject.BroadcastMessage ("EventEnableUpperLayers", SendMessageOptions.DontRequireReceiver);

        Animator.gameObject.BroadcastMessage("EventEnableIk", SendMessageOptions.DontRequireReceiver);

        if (info.IsWeaponHidden)
            ShowWeaponFromAnim ();

        if (helper != null) helper.StopAnim(info);

        isSkillAnimatinRunning = false;
        currentTimeout = null;
    }

    //Called on Start of the Intro
    private void OnStartWeaponAnimation(AssetSkillAnimationInfo info, float duration)
    {
        if (weaponController != null && info.WeaponClipMiddle != null)
        {
            weaponController.StartAnimation(new WeaponAnimationOverrideController.AnimInfo
            {
                ClipMiddle = info.WeaponClipMiddle,
                SpeedMiddle = info.WeaponSpeedMiddle,
                SpeedIntro = 1f,
                SpeedOutro = 1f,
            }, duration);
        }
    }

    private void OnStopWeaponAnimation()
    {
        if (weaponController != null)
            weaponController.StopAnimation();
    }

    /// <summary>
    /// Stops the running coroutine without its outro, putting back what it changed so the next
    /// skill starts clean.
    /// </summary>
    void ForcefullyStopCurrentAnimation()
    {
        if (Animator)
        {
            Animator.gameObject.BroadcastMessage("EventEnableUpperLayers", SendMessageOptions.DontRequireReceiver); 
            Animator.gameObject.BroadcastMessage("EventEnableIk", SendMessageOptions.DontRequireReceiver);
            animatorParameterHelper.ResetTrigger(HumanRigParams.ParamSkillFullTrigger);
            animatorParameterHelper.ResetTrigger(HumanRigParams.ParamSkillHalfTrigger);
            animatorParameterHelper.ResetTrigger(HumanRigParams.ParamSkillExitTrigger);
            animatorParameterHelper.ResetTrigger(HumanRigParams.ParamSkillCancelTrigger);
            animatorParameterHelper.SetInteger(HumanRigParams.ParamSkillNumber, 0);
            animatorParameterHelper.SetInteger(HumanRigParams.ParamSkillType, 0);
            animatorParameterHelper.SetFloat(HumanRigParams.ParamSkillSpeedMiddle, 1f);
        }

        ShowWeaponFromAnim();

        StopAllCoroutines();

        OnStopWeaponAnimation();

        currentTimeout = null;
    }

    /// <summary>
    /// A non-positive duration falls back to the clip-based length; the early-exit time is then
    /// taken off, not below 0.
    /// </summary>
    public void StartSkillAnimation(AssetSkillAnimationInfo info, float duration)
    {
	    if (Animator == null ) return;

	    if (duration <= 0)
		    duration = CalculateCannonicalDuration (info);

	    duration = Mathf.Max(0, duration - info.DurationToExitEarlier);

        if (isSkillAnimatinRunning)
        {
            this.ForcefullyStopCurrentAnimation();
        }

        currentTimeout = new StoppableTimeout(duration, info.EnforcedMinTime);

	    StartCoroutine (CoRunSkillAnimation (info, currentTimeout, duration));
    }

    private Action nextAnimationStartCall;

    /// <summary>
    /// Unlike StartSkillAnimation, this lets the current skill end normally and queues the new one,
    /// started from Update; DurationToExitEarlier is not applied here.
    /// </summary>
    public void MiddleSkillAnimation(AssetSkillAnimationInfo info, float duration)
    {
        if (Animator == null) return;

        if (duration <= 0)
            duration = CalculateCannonicalDuration(info);

        //If previous animation is still running but is set with very short duration, we need to force a stop of current animation before starting the new one.
        if (isSkillAnimatinRunning)
        {
            if (currentTimeout != null)
                currentTimeout.Stop();
            // Only the latest queued call is kept; an earlier pending one is replaced.
            nextAnimationStartCall = () =>
            {
                currentTimeout = new StoppableTimeout(duration, info.EnforcedMinTime);
                this.StartCoroutine(CoRunSkillAnimation(info, currentTimeout, duration));
            };
        }
        else
        {
            currentTimeout = new StoppableTimeout(duration, info.EnforcedMinTime);
            this.StartCoroutine(CoRunSkillAnimation(info, currentTimeout, duration));
        }
    }

    /// <summary>
    /// Sums intro and middle at their speeds, for example a 1s intro at speed 2 and a 3s middle at
    /// speed 1 give 3.5s.
    /// </summary>
    float CalculateCannonicalDuration (AssetSkillAnimationInfo info)
    {
	    float t = 0;

	    if (info.ClipIntro != null)
	    {
		    t += (info.ClipIntro.length * 1 / info.SpeedIntro);
	    }

	    if (info.ClipMiddle != null)
	    {
		    t += (info.ClipMiddle.length * 1 / info.SpeedMiddle);
	    }

	    return t;
    }

    public void StopSkillAnimation ()
    {
	    if (Animator == null) return;

	    if (currentTimeout != null)
		    currentTimeout.Stop ();

	    currentTimeout = null;
    }

    /// <summary>
    /// Cancel, unlike Stop, lets the coroutine choose the cancel outro.
    /// </summary>
    public void CancelSkillAnimation ()
    {
	    if (Animator == null) return;

	    if (currentTimeout != null)
		    currentTimeout.Cancel ();

	    currentTimeout = null;
    }

    public void HideWeaponFromAnim ()
    {
	    if (setup != null && setup.WeaponMain != null) setup.WeaponMain.SetActive (false);
	    if (setup != null && setup.WeaponOff != null) setup.WeaponOff.SetActive (false);
    }
    public void ShowWeaponFromAnim ()
    {
	    if (setup != null && setup.WeaponMain != null) setup.WeaponMain.SetActive (true);
	    if (setup != null && setup.WeaponOff != null) setup.WeaponOff.SetActive (true);
    }

    void Update()
    {
        // The queued start runs only once the previous coroutine has cleared its running flag.
        if (nextAnimationStartCall != null && !isSkillAnimatinRunning)
        {
            var a = nextAnimationStartCall;
            nextAnimationStartCall = null;
            a();
        }
    }

    void OnHeal(float amount)
    {
        // Amounts at or below the threshold do not play a reaction.
        if (Animator != null && amount > AnimTriggerThreshold_OnHeal)
            animatorParameterHelper.SetTrigger(HumanRigParams.OnHeal);

    }
    void OnDamage(float amount)
    {
        if (Animator != null && amount > AnimTriggerThreshold_OnDamage)
            animatorParameterHelper.SetTrigger(HumanRigParams.OnDamage);
    }
}
