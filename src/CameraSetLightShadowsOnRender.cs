/*
 * Overrides MainLight's shadow type only while this camera renders: OnPreCull saves the light's
 * setting and swaps in Shadows, and OnPostRender puts the saved value back.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraSetLightShadowsOnRender : MonoBehaviour
{
    public Light MainLight;
    public LightShadows Shadows;

    private LightShadows oldShadows;

    private void OnPreCull()
    {
        this.oldShadows = MainLight.shadows;
        MainLight.shadows = Shadows;
    }

    private void OnPostRender()
    {
        MainLight.shadows = this.oldShadows;
    }
}
