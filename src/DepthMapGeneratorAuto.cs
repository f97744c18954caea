/*
 * Produces the depth texture automatically every frame through a private, disabled helper camera
 * instead of the host camera. OnRenderImage keeps the helper synced with the host camera, renders
 * depth into the inherited DepthTexture, then passes the frame image through unchanged. OnDisable
 * destroys both the helper object and the texture.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class DepthMapGeneratorAuto : DepthMapGenerator
{
    private Camera mDepthCamera;

    void OnEnable()
    {
        CreateDepthCamera();
        CreateDepthTexture();
    }

    void OnDisable()
    {
        if (mDepthCamera != null)
        {
            // The helper lives on its own GameObject, so the whole object is destroyed, not just
            // the component.
            DestroyImmediate(mDepthCamera.gameObject);
        }
        mDepthCamera = null;

        DestroyImmediate(DepthTexture);
        DepthTexture = null;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        CreateDepthCamera();
        CreateDepthTexture();

        mDepthCamera.targetTexture = DepthTexture;
        mDepthCamera.RenderWithShader(Shader.Find("Hidden/Camera-CustomDepthTexture"), "RenderType");

        // The image is copied straight through; this hook only serves as a per-frame trigger.
        Graphics.Blit(source, destination);
    }

    private void CreateDepthCamera()
    {
        if (mDepthCamera == null)
        {
            var go = new GameObject("DepthCamera");
            mDepthCamera = go.AddComponent<Camera>();
            // Disabled so it draws only when RenderWithShader is called explicitly.
            mDepthCamera.enabled = false;
        }

        // CopyFrom runs every call so the helper follows the host camera's pose and projection.
        // The background and clear flags are set after it because CopyFrom would overwrite them,
        // giving black wherever no object was drawn.
        mDepthCamera.CopyFrom(GetComponent<Camera>());
        mDepthCamera.backgroundColor = Color.black;
        mDepthCamera.clearFlags = CameraClearFlags.SolidColor;
    }
}
