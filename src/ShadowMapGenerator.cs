/*
 * Owns the shadow-map target of an orthographic camera and publishes what shaders need to sample
 * it. Awake picks a plain depth texture or an ARGB32 texture of encoded depth, with a matching
 * replacement shader and clear mode.
 */
using System;
using UnityEngine;

/// <summary>
/// Sets these global shader constants
/// - _ShadowProjectionMatrix
/// - _ShadowMapTex
/// - _InvShadowMapTexSize
/// - _ShadowMapBias
/// - _InvShadowColor
/// 
/// First we create a rendertexture on Awake and set it as camera's target_texture.
/// Then in LateUpdate we calculate the transform matrix and pass it to shader
/// together with the shadow map texture.
/// 
/// The shadow map itself is rendered with camera.Render() when RenderShadowMap is called.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class ShadowMapGenerator : MonoBehaviour
{
	public Texture	DisabledShadowMap;
	
	[HideInInspector]
	public RenderTexture	ShadowMap;
	
	public int ShadowMapSize    = 1024;
	public float Bias			= 0.001f;
	public Color LightColor		= Color.white;
	
	[Range(0,1)]
	public float ShadowIntensity = 0.5f;
	public int ShadowLodLevel   = 300;
    public bool EncodedDepth;

    /// <summary>
    /// The comparison is strictly greater: with ShadowLodLevel 300, a global LOD of 300 or less
    /// disables shadows.
    /// </summary>
    private bool isShadowEnabled
    {
		get
		{
			return (Shader.globalMaximumLOD > ShadowLodLevel);
		}
    }

	private Matrix4x4 texMatrix;

    private float invShadowMapSize;
    private Camera shadowCam;

    void Awake()
    {
        if (EncodedDepth)
        {
            ShadowMap = new RenderTexture(ShadowMapSize, ShadowMapSize, 16, RenderTextureFormat.ARGB32);
        }
        else
        {
            ShadowMap = new RenderTexture(ShadowMapSize, ShadowMapSize, 24, RenderTextureFormat.Depth);
        }

        ShadowMap.name = "ShadowMap";
        ShadowMap.filterMode = FilterMode.Point;
        // Texel size, e.g. 1/1024 ≈ 0.000977; it is computed once, so a later ShadowMapSize change
        // does not update it.
        invShadowMapSize = (1.0f/ShadowMapSize) ;

        shadowCam = GetComponent<Camera>();
        shadowCam.targetTexture = ShadowMap;
        if (EncodedDepth)
        {
            shadowCam.SetReplacementShader(Shader.Find("Custom/RenderDepth2RGBA"), "");
            shadowCam.clearFlags = CameraClearFlags.SolidColor;
            // Clears to the encoded color of a depth just below 1.
            shadowCam.backgroundColor = EncodeDepth(1f - 0.0001f);
        }
        else
        {
            shadowCam.SetReplacementShader(Shader.Find("Hidden/Camera-CustomDepthTexture"), "ShadowRenderType");
            shadowCam.clearFlags = CameraClearFlags.Depth;
        }

        if (!shadowCam.orthographic)
        {
            Debug.LogError("Shadow Cam must be orthographic!");
            shadowCam.orthographic = true;
        }
        // Scale 0.5 and offset 0.5 on x, y and z map clip coordinates from -1..1 to 0..1: -1 → 0,
        // 0 → 0.5, 1 → 1.
        texMatrix = Matrix4x4.identity;
        texMatrix.m00 = 0.5f;
        texMatrix.m11 = 0.5f;
        texMatrix.m22 = 0.5f;
        texMatrix.m03 = 0.5f;
        texMatrix.m13 = 0.5f;
        texMatrix.m23 = 0.5f;
    }

    void LateUpdate()
	{
        // Applied right to left: world to camera space, camera to clip space, then clip to texture
        // space.
        Matrix4x4 mShadowProjectionMatrix = texMatrix * shadowCam.projectionMatrix * shadowCam.worldToCameraMatrix;
        Shader.SetGlobalMatrix("_ShadowProjectionMatrix", mShadowProjectionMatrix);
		// With shadows disabled, DisabledShadowMap is bound instead of the render target.
		Shader.SetGlobalTexture("_ShadowMapTex", isShadowEnabled?ShadowMap:DisabledShadowMap);
        Shader.SetGlobalFloat("_InvShadowMapTexSize", invShadowMapSize);
		Shader.SetGlobalFloat("_ShadowMapBias", Bias);
        // E.g. white light at intensity 0.5 gives 0.5 in every channel, alpha included.
        Shader.SetGlobalColor("_InvShadowColor", LightColor * ShadowIntensity);
    }

	public void RenderShadowMap()
	{
		if (isShadowEnabled)
		{
			shadowCam.Render ();
		}
	}

    Color EncodeDepth(float depth)
    {
        // Scales depth by four factors and keeps each fractional part. The first two channels then
        // lose 1/255 of the second result, the third loses 1/255 of the third, and the fourth is
        // unchanged.
        Vector4 bitSh = new Vector4(1.0f, 255.0f, 62025.0f, 160581375.0f) * depth;
        bitSh = frac(bitSh);

        Vector4 bitSh2 = new Vector4(bitSh.y, bitSh.y, bitSh.z, bitSh.w);

        bitSh -= mul(bitSh2, new Vector4(1.0f / 255.0f, 1.0f / 255.0f, 1.0f / 255.0f, 0.0f));
        return bitSh;
    }
    Vector4 frac(Vector4 orig)
    {
        return new Vector4(frac(orig.x), frac(orig.y),frac(orig.z),frac(orig.w));
    }
    float frac(float orig)
    {
        float v = Mathf.Floor(orig);
        return orig - v;
    }
    /// <summary>
    /// Component-wise product, not a matrix multiply.
    /// </summary>
    Vector4 mul(Vector4 lhs, Vector4 rhs)
    {
        return new Vector4(lhs.x*rhs.x,lhs.y*rhs.y,lhs.z*rhs.z,lhs.w*rhs.w);
    }
}
