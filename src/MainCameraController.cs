/*
 * Singleton that switches the shadow post-process and its directional light together, so the
 * post-process's enabled flag also reports the shadow state.
 */
using UnityEngine;

public class MainCameraController : UKUnitySingletonManuallyCreated<MainCameraController> {

    public ShadowCameraPostPro ShadowCameraPostPro;
    public Light ShadowDirectionalLight;

	public bool IsShadowsActive {
		get { return this.ShadowCameraPostPro.enabled; }
	}

    public void SetShadowsActive(bool active) {
        this.ShadowCameraPostPro.enabled = active;
        this.ShadowDirectionalLight.gameObject.SetActive(active);
    }
}
