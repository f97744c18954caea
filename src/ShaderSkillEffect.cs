/*
 * Plays a timed pulse on the materials of the renderer most recently baked by the linked
 * SkinnedMeshBaker. TriggerEffect starts the CoEffect coroutine, which runs a progress value from
 * 0 to 1 over the effect duration. Each frame it pushes the curve-shaped progress, colour, rim
 * power, spell texture and world X/Z position into shader properties through UpdateShader.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShaderSkillEffect : MonoBehaviour {

    public Color SkillColor = Color.cyan;
    public float SkillRimPower = 1.0f;

    private float effectValue;
    public float EffectValue { get { return this.effectValue; } }

    public float EffectTime = 1.0f;
    public float MinEffectTime = 0.25f;
    public Texture2D SpellTexture;

    public AnimationCurve Curve;
    public SkinnedMeshBaker m_meshBaker;

    public void TriggerEffect()
    {
        // Stopping by the same name before starting means a second trigger restarts the pulse from
        // 0 instead of running two coroutines side by side.
        StopCoroutine("CoEffect");
        StartCoroutine("CoEffect");
    }

    void UpdateShader()
    {
        // With no baker, or nothing baked yet, the effect runs its timer but writes nothing.
        if (m_meshBaker != null && m_meshBaker.LastBakedSkinnedMeshRenderer != null)
        {
            // These are sharedMaterials, so every renderer using the same material objects shows
            // the same pulse.
            foreach (var material in m_meshBaker.LastBakedSkinnedMeshRenderer.sharedMaterials)
            {
                material.SetFloat("_pulseShift", this.Curve.Evaluate(this.effectValue));

                material.SetFloat("_RimPower", this.SkillRimPower);
                material.SetColor("_pulseColor", this.SkillColor);
                material.SetTexture("_SpellTex", this.SpellTexture);

                material.SetFloat("spellMappingShiftX", transform.position.x);
                material.SetFloat("spellMappingShiftZ", transform.position.z);
                material.SetFloat("PosX", transform.position.x);
                material.SetFloat("PosZ", transform.position.z);
            }
        }
    }

    System.Collections.IEnumerator CoEffect()
    {
        effectValue = 0.0f;

        float start = Time.time;
        // The duration is at least MinEffectTime; with EffectTime 0.1 and MinEffectTime 0.25 the
        // pulse lasts 0.25 s.
        float until = Time.time + Mathf.Max(MinEffectTime, EffectTime);

        while (Time.time < until)
        {
            this.effectValue = UKMathHelper.MapIntoRange(Time.time, start, until, 0.0f, 1.0f);
            this.UpdateShader();

            yield return null;     
        }

        // The loop ends as soon as the time passes until, so the end value is set explicitly to
        // make the last frame land on Curve's value at 1.
        effectValue = 1.0f;
        this.UpdateShader();
    }
}
