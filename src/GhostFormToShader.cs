/*
 * Copies its colour, bulge, brightness and saturation onto an attached AttachedEffectVfxs every
 * frame, so animating these fields drives the character's look. DestroyStatusVfx writes back
 * white, 0, 1 and 1.
 */
using UnityEngine;

public class GhostFormToShader : MonoBehaviour {
    public Color MultiColor = Color.white;
    public float BulgeIntensity = 0;
    public float Brightness = 3;
    public float Saturation = 0;

    AttachedEffectVfxs charakterMaterialRef;

    void Update()
    {
        if (charakterMaterialRef == null)
            return;
        charakterMaterialRef.MultiColor = MultiColor;
        charakterMaterialRef.BulgeIntensity = BulgeIntensity;
        charakterMaterialRef.Brightness = Brightness;
        charakterMaterialRef.Saturation = Saturation;
    }

    public void OnAttachedEffectVfxs(AttachedEffectVfxs attachedVfx)
    {
        charakterMaterialRef = attachedVfx;
        // Calling Update at once applies the values in the same frame the reference arrives.
        Update();
    }

    public void DestroyStatusVfx()
    {
        if (charakterMaterialRef == null)
            return;

        // These reset values differ from the field defaults of brightness 3 and saturation 0.
        charakterMaterialRef.MultiColor = Color.white;
        charakterMaterialRef.BulgeIntensity = 0;
        charakterMaterialRef.Brightness = 1;
        charakterMaterialRef.Saturation = 1;
    }
}
