/*
 * Plays the presentation of a skill cast on a body. TriggerSkillCast turns the game-time cast end
 * into a local duration and records it through StartSkillAnimation, which also broadcasts
 * OnStartSkillAnimation to the GameObject's components. It then runs the intro sound and cast
 * effect as one parallel command on a private command runner and fires an optional shader effect.
 * TriggerSkillCastCancel clears the recorded animation, broadcasts OnCancelSkillAnimation and
 * cancels that runner. Awake must have run before any trigger, because it caches BodyState and
 * creates the runner.
 */
using UnityEngine;
using TalGameCommon;
using TalGameCommon.Data;
using log4net;

/// <summary>
/// Body casting.
/// When a skill cast is triggered, the body plays the skill's cast animation for the remaining
/// cast time, together with the skill's intro sound, cast visual effect and shader effect.
/// When a cast is cancelled, the animation and the running cast effects are stopped.
/// </summary>
[RequireComponent(typeof(BodyState))]
public class BodyCasting : MonoBehaviour {
	private static readonly ILog log = LogManager.GetLogger(typeof(BodyCasting));
    /// <summary>
    /// Message payload for OnStartSkillAnimation receivers such as BodyStateToAnimation. StartTime
    /// is the Time.time at send. BodyStateToAnimation also builds this struct itself, with Duration
    /// float.MaxValue for full-body overrides and 0 for one-shots.
    /// </summary>
    public struct CastAnimationInfo {
		public string Name;
		public float Duration;
		public float StartTime;
	}

    private BodyState bodyState;
    private float skillAnimationStartTime;
    private float skillAnimationDuration;
    private string skillAnimationName;

    public void StartSkillAnimation(string animationName, float duration) {
		if(log.IsDebugEnabled) {
            log.DebugFormat("start skill animation {0} with duration {1}", animationName, duration);
        }
		
		// Start and duration together define the running window read by IsCastAnimationRunning and
		// SkillAnimationEndTime. For example, start 12.0 and duration 1.5 count as running until
		// 13.5.
		skillAnimationStartTime = Time.time;
		skillAnimationDuration = duration;
        skillAnimationName = animationName;
        gameObject.SendMessage("OnStartSkillAnimation", new CastAnimationInfo() {
            Name=animationName, Duration=duration, StartTime=Time.time 
        }, SendMessageOptions.DontRequireReceiver);
	}
	public void CancelSkillAnimation() {
		// Zeroing both makes the end time 0, so IsCastAnimationRunning turns false at once.
		skillAnimationStartTime = 0;
		skillAnimationDuration = 0;
        skillAnimationName = null;
        gameObject.SendMessage("OnCancelSkillAnimation", SendMessageOptions.DontRequireReceiver);
    }

    public bool IsCastAnimationRunning
    {
        get
        {
            // Strict less-than, so a zero or negative duration never counts as running.
            return Time.time < skillAnimationStartTime + skillAnimationDuration;
        }
    }

    public string SkillAnimationName {
        get {
            return skillAnimationName;
        }
    }

    public float SkillAnimationStartTime
    {
        get
        {
            return skillAnimationStartTime;
        }
    }

    public float SkillAnimationDuration
    {
        get
        {
            return skillAnimationDuration;
        }
    }

    public float SkillAnimationEndTime
    {
        get
        {
            return skillAnimationStartTime + skillAnimationDuration;
        }
    }

    #region comand runner
    UKCommandRunner cmdRunner;
    void Awake() {
        bodyState = GetComponent<BodyState>();
        // The runner lives on its own child object under this body, so it follows the body's
        // transform and is destroyed with it.
        GameObject goCastingCmdRunner = new GameObject("CmdRunnerCasting");
        goCastingCmdRunner.transform.parent = this.transform;
        this.cmdRunner = goCastingCmdRunner.AddComponent<UKCommandRunner>();
    }

    public void TriggerSkillCast(int skillId, double castUntilTime)
    {
        SkillDefinition skill = UKUnitySingletonManuallyCreated<Skills>.Instance.GetById(skillId);
        // Game-time end minus the current tick's start time gives the remaining cast. For example,
        // 105.75 − 104.5 = 1.25 seconds. If the end has already passed, the duration is negative
        // and the animation is reported as not running.
        var duration = (float)(castUntilTime - UKUnitySingletonManuallyCreated<GameTime>.Instance.TimeGameOnTickStart);
        StartSkillAnimation(skill.Animation, duration);

        SkillDefinition skillDefinition = UKUnitySingletonManuallyCreated<Skills>.Instance.GetById(skillId);
        MasterAudioSoundCommand introSoundCmd = string.IsNullOrEmpty(skillDefinition.AudioIntroSound) ? null :
            new MasterAudioSoundCommand(
            skillDefinition.AudioIntroSound,
            bodyState.CachedTransform.position,
            0.2f);

        // No spawn command when the skill has no cast asset or no VfxManager instance exists. The
        // intro sound above is likewise null when the skill has no sound.
        UKCommandGameObjectLifetime spawnCmd = string.IsNullOrEmpty(skillDefinition.CastAsset) || UKUnitySingletonManuallyCreated<VfxManager>.Instance == null ? null :
            new UKCommandGameObjectLifetime(UKUnitySingletonManuallyCreated<VfxManager>.Instance.SpawnFromCast(
            bodyState,
            skillDefinition.CastAsset));

        // Sound and effect are grouped into one command on the same runner that
        // TriggerSkillCastCancel cancels.
        cmdRunner.CancelAssignAndExecute(new UKCommandParallel().AddCommand(introSoundCmd).AddCommand(spawnCmd));

        if (skill.HasCastShaderEffect)
        {
            ShaderSkillEffect sse = GetComponent<ShaderSkillEffect>();
            if (sse != null)
            {
                // The shader effect gets the same remaining cast time as the animation. Bodies
                // without a ShaderSkillEffect component skip it.
                sse.EffectTime = duration;
                sse.TriggerEffect();
            }
        }
    }

    public void TriggerSkillCastCancel(bool wasInterrupted)
    {
        CancelSkillAnimation();
        cmdRunner.Cancel();
    }

    public void TriggerSkillCastFinished()
    {

    }
    #endregion
}
