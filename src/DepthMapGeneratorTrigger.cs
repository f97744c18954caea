/*
 * Calls the target generator's RenderDepth just before this camera renders, so depth is refreshed
 * once per frame for it.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode()]
public class DepthMapGeneratorTrigger : MonoBehaviour
{
    public DepthMapGenerator Target;

    void OnPreRender()
    {
        Target.RenderDepth();
    }
}
