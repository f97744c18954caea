using UnityEngine;

/// <summary>
/// Used to explicitly render shadow map when any camera came into rendering.
/// A dirty way to do this but works fine.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class ShadowMapGeneratorTrigger : MonoBehaviour
{
	public ShadowMapGenerator Target;
	
	/// <summary>
	/// This runs before every render of this camera, so the shadow map is refreshed once per
	/// rendering camera per frame.
	/// </summary>
	void OnPreRender()
	{
		Target.RenderShadowMap ();
	}
}
