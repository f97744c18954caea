/*
 * Tints a set of UI graphics from a gradient that follows the local player's progress through the
 * thirst window. Each frame it reads the window start and end from the bound player. It maps the
 * current time onto a value from 1 at the start to 0 at the end, using extrapolated game time or
 * Unity time when there is no Game singleton. A pulsing flash offset is added to that value, plus
 * a stronger sine when few minutes remain, before the gradient is sampled. Test mode feeds TestVal
 * in directly instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OverlayCameraThirst : MonoBehaviour
{
    public List<Graphic> Images;
    public UnityUIGameInterface Binding;
    public Gradient Gradient;
    public float MinTime;
    public float MaxTime;
    public bool Test;
    public float TestVal;
    public bool TestIsBlinking;
    public AnimationCurve FlashCurve;
    public float FlashCurveScale;
    public int BlinkMinutesThreshold = 5;
    public float BlinkSinFreqMul = 1f;
    public float BlinkSinAmplitude = 1f;
    
    private void Update()
    {
        if (Test)
        {
            SetValue(TestVal);
        }
        else
        {
            // With no local player, the last MinTime and MaxTime stay in use.
            if (Binding.LocalPlayer != null)
            {
                MinTime = Binding.LocalPlayer.ThirstStartGameTime;
                MaxTime = Binding.LocalPlayer.ThirstUntilGameTime;                
            }

            var time = UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance != null
                ? (float)UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.GameTimeLocalExtrapolated
                : Time.time;
            SetTime(time);
        }
    }

    private bool IsBlinking()
    {
        var time = UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance != null
            ? (float)UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.GameTimeLocalExtrapolated
            : Time.time;
        // Minutes left, rounded up and floored at zero; for example, 250 s left gives ceil(4.17) =
        // 5, which starts blinking under the default threshold of 5.
        var m = Mathf.CeilToInt((MaxTime - time) / 60);
        m = Mathf.Max(0, m);
        return TestIsBlinking || m <= BlinkMinutesThreshold;
    }

    private void SetTime(float time)
    {
        // The call maps time from the MinTime..MaxTime range onto 1..0, so the value falls as the
        // thirst deadline approaches.
        var timeNormalize = UKMathHelper.MapIntoRange(time, MinTime, MaxTime, 1f, 0f);
        SetValue(timeNormalize);
    }

    private void SetValue(float f)
    {
        // The base flash is the curve sampled at a sine of time, so it pulses even when not
        // blinking.
        var flash = FlashCurve.Evaluate(Mathf.Sin(Time.time * FlashCurveScale));
        if (IsBlinking())
        {
            flash += Mathf.Sin(Time.time * BlinkSinFreqMul) * BlinkSinAmplitude;
        }

        // Clamping keeps the gradient input within 0..1 after the offsets are added.
        f = Mathf.Clamp01(f + flash);
        foreach (var image in Images)
        {
            image.color = Gradient.Evaluate(f);
        }
    }
}
