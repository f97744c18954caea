/*
 * Image effect that renders ShadowCamera into a temporary texture the size of the frame. It then
 * blits the frame through an overlay material fed that texture, a fixed UV transform and
 * Intensity, using the pass chosen by BlendMode. Without a shader or camera, the frame is copied
 * unchanged.
 */
using UnityEngine;

/// <summary>
/// We render a special camera (sharing the main camera's property) to 
/// render a texture containing the shadow only. Then we use a special post_pro 
/// shader to multiplication blend the shadow to the main scene. 
/// </summary>
[ExecuteInEditMode]
public class ShadowCameraPostPro : MonoBehaviour
{   
	/// <summary>
	/// Each value is used as the shader pass index for the blit, so the order must match the
	/// overlay shader's passes.
	/// </summary>
	public enum ShadowBlendMode
	{
		Shadow = 0,
		Ignore = 1,
		Overwrite = 2,
        Test = 3,
	};
    
 	public ShadowBlendMode BlendMode;
	public Shader ShadowOverlayShader;
    public Camera ShadowCamera;
    public float Intensity;
	
    private Material _shadowOverlayMaterial;
    /// <summary>
    /// Created on first use. HideAndDontSave keeps it out of the scene and unsaved, so OnDisable
    /// destroys it explicitly.
    /// </summary>
    private Material ShadowOverlayMaterial
    {
        get
        {
            if ( _shadowOverlayMaterial == null )
            {
                _shadowOverlayMaterial = new Material(ShadowOverlayShader);
                _shadowOverlayMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
            return _shadowOverlayMaterial;
        }
    }

	void Start()
	{
        // Disable if we don't support image effects
        if (!SystemInfo.supportsImageEffects)
        {
            // A disabled effect no longer receives OnRenderImage.
            enabled = false;
            return;
        }
	}

	void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
	{
        if ( ShadowOverlayShader == null || ShadowCamera == null )
        {
            Graphics.Blit(sourceTexture, destTexture);
            return;
        }
        RenderTexture tmpTex = null;
        if (ShadowOverlayShader)
		{
            RenderTexture origTexture = ShadowCamera.targetTexture;
            bool isShadowCamOrig = ShadowCamera.gameObject.activeSelf;
            // Uses depth 0 and the source format; it is released at the end of each call.
            tmpTex = RenderTexture.GetTemporary(sourceTexture.width, sourceTexture.height, 0, sourceTexture.format);           
            // The camera is activated only for this explicit Render call, and its active state and
            // target are restored below.
            ShadowCamera.gameObject.SetActive(true);
            ShadowCamera.targetTexture = tmpTex;

            ShadowCamera.Render();

            Vector4 uvTransform = new Vector4(+1.000000f, +0.000000f, +0.000000f, +1.000000f);
            Material shadowOverlayMaterial = ShadowOverlayMaterial;
            shadowOverlayMaterial.SetVector("_UV_Transform", uvTransform);
            shadowOverlayMaterial.SetFloat("_Intensity", Intensity);
            shadowOverlayMaterial.SetTexture("_Overlay", tmpTex);
            Graphics.Blit(sourceTexture, destTexture, shadowOverlayMaterial, (int)BlendMode);
            tmpTex.wrapMode = TextureWrapMode.Clamp;


            ShadowCamera.gameObject.SetActive(isShadowCamOrig);
            ShadowCamera.targetTexture = origTexture;

		}
        if (tmpTex)
        {
            RenderTexture.ReleaseTemporary(tmpTex);
        }
	}
	

	void OnDisable()
	{
        if (_shadowOverlayMaterial)
		{
			DestroyImmediate(_shadowOverlayMaterial);
			_shadowOverlayMaterial = null;
		}
	}
}
