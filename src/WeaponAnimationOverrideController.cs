using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Swaps the weapon slot clips on an override of the original controller and plays intro, middle
/// and outro through animator triggers.
/// </summary>
public class WeaponAnimationOverrideController : MonoBehaviour {

    [System.Serializable]
    public struct AnimInfo {
		public AnimationClip ClipIntro;
		public AnimationClip ClipMiddle;
		public AnimationClip ClipOutro;

		public float SpeedIntro;
		public float SpeedMiddle;
		public float SpeedOutro; //speed for intro/middle/outro animation

		public float EnforcedMinTime; //normally the intro is played until the end, unless the skill animation is shorter than the time it takes to play the intro. Through this though you can enforce a specific time to play the intro animation for at least.
    }

    public Animator Animator;
	public string SlotNameIntro = "WeaponSlotIntro";
    public string SlotNameMiddle = "WeaponSlotMiddle";
    public string SlotNameOutro = "WeaponSlotOutro";

    public string SpeedIntro = "speed_intro";
    public string SpeedMiddle = "speed_middle";
    public string SpeedOutro = "speed_outro";

    public string TriggerStart = "t_intro";
    public string TriggerStop = "t_outro";
    public string TriggerStartFull = "t_intro_full";
    public string SlotNameFull = "WeaponSlotFull";

    RuntimeAnimatorController originalRuntimeController = null;
    StoppableTimeout currentTimeout = null;


    /// <summary>
    /// The controller stored here is used as the base for every override, so assign it before any
    /// override is applied.
    /// </summary>
    public void AssignAnimator(Animator animator){
        Animator = animator;
        originalRuntimeController = Animator.runtimeAnimatorController;
    }

    void Awake(){
        if (Animator != null) AssignAnimator(Animator);
    }

    IEnumerator CoStartSkillAnimation(AnimInfo info, StoppableTimeout timeout){
        // A new override is made on each start, so clips from an earlier skill are not carried
        // over.
        AnimatorOverrideController overrideController = new AnimatorOverrideController();
        overrideController.runtimeAnimatorController = originalRuntimeController;
        int iTwoLayers = 1;
        bool twoLayers = iTwoLayers != 0;
        if (twoLayers) {
            overrideController[SlotNameIntro] = info.ClipIntro;
            overrideController[SlotNameMiddle] = info.ClipMiddle;
            overrideController[SlotNameOutro] = info.ClipOutro;
        } else {
            overrideController[SlotNameFull] = info.ClipMiddle;
        }

        // Replacing the controller resets animator parameters, so they are saved and then
        // restored.
        var animParams = AnimatorControllerUtils.SaveParams(Animator);
        Animator.runtimeAnimatorController = overrideController;
        AnimatorControllerUtils.RestoreParams(Animator, animParams);


        Animator.SetFloat(SpeedIntro, info.SpeedIntro);
        Animator.SetFloat(SpeedMiddle, info.SpeedMiddle);
        Animator.SetFloat(SpeedOutro, info.SpeedOutro);
        if (twoLayers) {
            Animator.SetTrigger(TriggerStart);
            // The coroutine holds here until the timeout ends, then triggers the outro.
            while (timeout.IsRunning) {
                yield return null; //can be interrupted by timeout
            }
            Animator.SetTrigger(TriggerStop);
        } else {
            Animator.SetTrigger(TriggerStartFull);
            while (timeout.IsRunning) {
                yield return null; //can be interrupted by timeout
            }
            Animator.SetTrigger(TriggerStop);
        }


    }

    /// <summary>
    /// Stopping all coroutines ends any running skill animation without setting the outro trigger.
    /// </summary>
    void ForcefullyStopCurrentAnimation() {
        StopAllCoroutines();
        currentTimeout = null;
    }

    //Call this method to play a new animation, after playing a fixed animation it will play the outro automatically
    //If during the fixed animation a new trigger is called, previous animation is forced to end early.
    //duration - the length of the middle part of the animation (set 0 to calculate default length)
    public void StartAnimation(AnimInfo info, float duration){
        // A duration of zero or less uses the sum of the clip lengths, so 0.5 s intro + 1 s middle
        // + 0.5 s outro gives 2 s.
        if (Animator == null) return;

        if (duration <= 0.0f) {
            duration = CalculateCannonicalDuration(info);
        }
        

        // Only one animation runs at a time; starting a new one cuts off the previous one.
        ForcefullyStopCurrentAnimation();
        currentTimeout = new StoppableTimeout(duration, info.EnforcedMinTime);
        
        StartCoroutine(CoStartSkillAnimation(info, currentTimeout));
    }

    //cannonical duration is the clip lengths at speed factor = 1.0
    private float CalculateCannonicalDuration(AnimInfo info){
        // Missing clips count as zero length.
        float sum = 0.0f;
        if (info.ClipIntro != null) sum += info.ClipIntro.length;
        if (info.ClipMiddle != null) sum += info.ClipMiddle.length;
        if (info.ClipOutro != null) sum += info.ClipOutro.length;
        return sum;
    }

    //Stops the current animation.
	//Call this method to return to the original idle state
	public void StopAnimation(){
        if (Animator == null) return;

        // Stop is handled by StoppableTimeout; this class only drops its reference.
        if (currentTimeout != null) {
            currentTimeout.Stop();
        }
        currentTimeout = null;
	}

    //Cancel animation without play the Outro animation, just instantly stop playing 
    public void CancelSkillAnimation(){
        if (Animator == null) return;

        if (currentTimeout != null) {
            currentTimeout.Cancel();
        }
        ForcefullyStopCurrentAnimation();
    }
}
