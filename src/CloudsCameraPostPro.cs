/*
 * Adds clouds over the main camera's image. Each frame it renders a second camera into a temporary
 * texture the size of the screen. It then blits the source through an overlay material that
 * receives that cloud texture, a depth texture from DepthMapGenerator, the inverse view-projection
 * matrix and YOffsetScale. The material is created lazily and destroyed on disable.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CloudsCameraPostPro : MonoBehaviour
{
	public Shader			CloudOverlayShader;
	
	private Material		_CloudOverlayMaterial;
	private Camera			mCam;
	private Matrix4x4		mInverseMVP;

	public Camera			CloudCamera;
	public DepthMapGenerator	DepthMapGenerator;

	public float			YOffsetScale = 0.05f;
	
	/// <summary>
	/// Created on first use from CloudOverlayShader and hidden and kept out of saving, so OnDisable
	/// must destroy it by hand.
	/// </summary>
	private Material		CloudOverlayMaterial
	{
		get
		{
			if (_CloudOverlayMaterial == null)
			{
				_CloudOverlayMaterial = new Material(CloudOverlayShader);
				_CloudOverlayMaterial.hideFlags = HideFlags.HideAndDontSave;
			}
			return _CloudOverlayMaterial;
		}
	}
	
	void	OnEnable()
	{
		mCam = GetComponent<Camera>();

		if (CloudOverlayShader == null)
			CloudOverlayShader = Shader.Find("Tal/CloudsCameraPostPro");
	}
	
	void	OnDisable()
	{
		if (_CloudOverlayMaterial)
		{
			DestroyImmediate(_CloudOverlayMaterial);
			_CloudOverlayMaterial = null;
		}
	}
	
	// Use this for initialization
	void	Start()
	{
		// Without image-effect support the component turns itself off, so OnRenderImage is no
		// longer used.
		if (!SystemInfo.supportsImageEffects)
		{
			enabled = false;
			return;
		}
	}

	void	OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
	{
		// With no shader or cloud camera, the frame passes through unchanged.
		if (CloudOverlayShader == null || CloudCamera == null)
		{
			Graphics.Blit(sourceTexture, destTexture);
			return;
		}
	

		// Create the clouds RenderTexture
		RenderTexture cloudTexture = null;
		if (CloudOverlayShader)
		{
			// Matches the source's size and format but has no depth buffer.
			cloudTexture = RenderTexture.GetTemporary(sourceTexture.width, sourceTexture.height, 0, sourceTexture.format);
			
			CloudCamera.targetTexture = cloudTexture;
			CloudCamera.Render();
			// Clearing targetTexture afterwards keeps the cloud camera from rendering into the
			// temporary texture once it is released.
			CloudCamera.targetTexture = null;
			
			cloudTexture.wrapMode = TextureWrapMode.Clamp;
			// Inverse of projection × view, which maps clip-space positions back to world space.
			mInverseMVP = (mCam.projectionMatrix * mCam.worldToCameraMatrix).inverse;

			// Apply the shader			
			Material	material = CloudOverlayMaterial;

			material.SetFloat("_YOffsetScale", YOffsetScale);
			material.SetMatrix("_InverseMVP", mInverseMVP);
			material.SetTexture("_Cloud", cloudTexture);
			material.SetTexture("_DepthTexture", DepthMapGenerator.DepthTexture);

			Graphics.Blit(sourceTexture, destTexture, material);
		}

		// Release resources
		if (cloudTexture)
			RenderTexture.ReleaseTemporary(cloudTexture);
	}
}
