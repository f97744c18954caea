/*
 * Owns a depth-format render texture sized to the screen and fills it on request by rendering this
 * camera with a replacement shader. OnEnable and RenderDepth both call CreateDepthTexture, which
 * rebuilds the texture whenever the screen size changes. OnDisable releases it.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode()]
public class DepthMapGenerator : MonoBehaviour
{
    public RenderTexture DepthTexture { get; protected set; }

    void OnEnable()
    {
        CreateDepthTexture();
    }

    void OnDisable()
    {
        DestroyImmediate(DepthTexture);
        DepthTexture = null;
    }

    public void RenderDepth()
    {
        CreateDepthTexture();

        var renderCamera = GetComponent<Camera>();
        renderCamera.targetTexture = DepthTexture;
        // Afterwards the camera keeps DepthTexture as its target. Objects are drawn with the
        // hidden shader's subshader that matches their RenderType tag.
        renderCamera.RenderWithShader(Shader.Find("Hidden/Camera-CustomDepthTexture"), "RenderType");
    }

    protected void CreateDepthTexture()
    {
        if (DepthTexture != null)
        {
            // A resize makes the old texture useless, so it is destroyed and recreated below at
            // the new size.
            if (DepthTexture.width != Screen.width || DepthTexture.height != Screen.height)
            {
                DestroyImmediate(DepthTexture);
                DepthTexture = null;
            }
        }

        if (DepthTexture == null)
        {
            // 24 is the depth buffer bit count.
            DepthTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.Depth);
            DepthTexture.autoGenerateMips = false;
            DepthTexture.name = "DepthTexture";
        }
    }
}
