using UnityEngine;

/// <summary>
/// Flashes the materials of the body's skinned renderers when it is hit or healed: the flash starts
/// at full strength and fades to nothing over EffectTime.
/// </summary>
public class ShaderHitEffect : MonoBehaviour {

    public Color HitColor = Color.white;

    private float effectValue;
    public float EffectValue { get { return this.effectValue; } }

    public float EffectTime = 0.25f;

    public void TriggerEffect()
    {
        // Restarts the flash from full strength when hit again mid-run.
        StopCoroutine("CoEffect");
        StartCoroutine("CoEffect");
    }

    void UpdateShader()
    {
        foreach (var skinnedMeshRenderer in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            foreach (var material in skinnedMeshRenderer.sharedMaterials)
            {
                if (material != null)
                {
                    material.SetFloat("_hitShift", this.effectValue);
                    material.SetColor("_hitColor", this.HitColor);
                }
            }
        }
    }

    System.Collections.IEnumerator CoEffect()
    {
        float start = Time.time;
        float until = Time.time + EffectTime;

        while (Time.time < until)
        {
            this.effectValue = UKMathHelper.MapIntoRange(Time.time, start, until, 1.0f, 0.0f);
            this.UpdateShader();

            yield return null;
        }

        effectValue = 0.0f;
        this.UpdateShader();
    }
}
