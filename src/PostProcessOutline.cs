/*
 * Camera image effect that feeds an outline material with camera data and draws it over the
 * screen. Start caches the camera and its transform and asks the camera for a depth texture. On
 * each rendered frame, it rebuilds four world-space rays from the camera to the far-plane corners.
 * It packs them into a matrix and sets them on Mat together with the camera position and the
 * outline settings, then draws source into destination through a hand-built full-screen quad.
 * OnDrawGizmos draws the same corner rays in the editor. The component also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostProcessOutline : MonoBehaviour
{
	// Outline configuration
	public Material Mat;
	public float SampleDist;
	public float EdgeExp;
	public Color OutlineColorTop;
    public Color OutlineColorBottom;
    public float Height = 0.0f;
	public float HeightScale = 100.0f;
	public float F = 1.0f;
	public float J = 1.0f;

	// Frustum corners
	private Matrix4x4 frustumCorners = Matrix4x4.identity;
	/// <summary>
	/// Set only in Start; OnRenderImage reads these fields and needs Start to have run first.
	/// </summary>
	private Camera cachedCamera;
	private Transform cachedCamTransform;

	
	// Create depth texture
	void Start()
	{
		cachedCamera = GetComponent<Camera>();
		cachedCamTransform = cachedCamera.transform;
		// Makes the camera render a depth texture every frame.
		cachedCamera.depthTextureMode = DepthTextureMode.Depth;
	}

	
	// Draw frustum
	void OnDrawGizmos()
	{
		// Get near and far planes
		float camNear = GetComponent<Camera>().nearClipPlane;
		float camFar = GetComponent<Camera>().farClipPlane;
		float camFov = GetComponent<Camera>().fieldOfView;
		float camAspect = GetComponent<Camera>().aspect;
		
		// Calculate half dimensions of both planes
		float fovWHalf = camFov * 0.5f;
		// Half extents of the near plane: near distance times tan(half FOV) gives the half height,
		// and times aspect the half width; for example, FOV 60 and near 0.3 give a half height of
		// 0.3 × tan 30° ≈ 0.173.
		Vector3 toRight = transform.GetComponent<Camera>().transform.right * camNear * Mathf.Tan(fovWHalf * Mathf.Deg2Rad) * camAspect;
		Vector3 toTop = transform.GetComponent<Camera>().transform.up * camNear * Mathf.Tan(fovWHalf * Mathf.Deg2Rad);
		
		Vector3 topLeft = (transform.GetComponent<Camera>().transform.forward * camNear - toRight + toTop);
		// A corner ray is a straight line from the camera, so scaling the near-corner length by
		// far/near gives the distance to the far-plane corner; the frustum is symmetric, so all
		// four corners share this length.
		float camScale = topLeft.magnitude * camFar / camNear;
		
		// Near/far clip plane
		topLeft.Normalize();
		// Normalizing and then scaling turns each near-plane corner vector into a vector from the
		// camera to the matching far-plane corner.
		topLeft *= camScale;
		Vector3 topRight = (transform.GetComponent<Camera>().transform.forward * camNear + toRight + toTop);
		topRight.Normalize();
		topRight *= camScale;
		Vector3 bottomRight = (transform.GetComponent<Camera>().transform.forward * camNear + toRight - toTop);
		bottomRight.Normalize();
		bottomRight *= camScale;
		Vector3 bottomLeft = (transform.GetComponent<Camera>().transform.forward * camNear - toRight - toTop);
		bottomLeft.Normalize();
		bottomLeft *= camScale;

		// The the focal point
		Vector3 pos = transform.position;

		// Draw debug
		Gizmos.color = Color.magenta;
		// Top corner rays are drawn magenta and bottom rays yellow.
		Gizmos.DrawLine(pos, pos + topLeft);
		Gizmos.DrawLine(pos, pos + topRight);

		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(pos, pos + bottomLeft);
		Gizmos.DrawLine(pos, pos + bottomRight);
	}
	
	
	// Post Process stack
	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		frustumCorners = Matrix4x4.identity;

		float camNear = cachedCamera.nearClipPlane;
		float camFar = cachedCamera.farClipPlane;
		float camFov = cachedCamera.fieldOfView;
		float camAspect = cachedCamera.aspect;

		float fovWHalf = camFov * 0.5f;
		Vector3 toRight = cachedCamTransform.right * camNear * Mathf.Tan(fovWHalf * Mathf.Deg2Rad) * camAspect;
		Vector3 toTop = cachedCamTransform.up * camNear * Mathf.Tan(fovWHalf * Mathf.Deg2Rad);
		
		Vector3 topLeft = (cachedCamTransform.forward * camNear - toRight + toTop);
		float camScale = topLeft.magnitude * camFar / camNear;

		topLeft.Normalize();
		topLeft *= camScale;
		Vector3 topRight = (cachedCamTransform.forward * camNear + toRight + toTop);
		topRight.Normalize();
		topRight *= camScale;
		Vector3 bottomRight = (cachedCamTransform.forward * camNear + toRight - toTop);
		bottomRight.Normalize();
		bottomRight *= camScale;
		Vector3 bottomLeft = (cachedCamTransform.forward * camNear - toRight - toTop);
		bottomLeft.Normalize();
		bottomLeft *= camScale;

		// Calculate frustum corners
		frustumCorners.SetRow(0, topLeft);
		frustumCorners.SetRow(1, topRight);
		frustumCorners.SetRow(2, bottomRight);
		frustumCorners.SetRow(3, bottomLeft);
		
		// Set up post process parameters
		Mat.SetMatrix("_FrustumCornersWS", frustumCorners);
		Mat.SetVector("_CameraWS", cachedCamTransform.position);
		// Packs Height and the reciprocal of HeightScale; for example, a HeightScale of 100 gives
		// 0.01.
		Mat.SetVector("_Y", new Vector4(Height, 1f / HeightScale));
		Mat.SetFloat("_F", F);
		Mat.SetFloat("_J", J);
		Mat.SetColor("_OutlineColorTop", OutlineColorTop);
		Mat.SetColor("_OutlineColorBottom", OutlineColorBottom);
		Mat.SetFloat("_SampleDistance", SampleDist);
		Mat.SetFloat("_Exponent", EdgeExp);
		
		// Automatically draws a quad
		CustomGraphicsBlit(source, destination, Mat, 0);
	}
	
	
	/// <summary>
	/// Draws a full-screen quad into dest with the given pass of fxMaterial, binding source as
	/// _MainTex. LoadOrtho maps 0..1 to the viewport, and texture coordinates run 0..1 with the
	/// vertices. Push and PopMatrix restore the previous GL matrices.
	/// </summary>
	static void CustomGraphicsBlit(RenderTexture source, RenderTexture dest, Material fxMaterial, int passNr)
	{
		// The target has to be made active before drawing; in Unity, a null dest means the screen.
		RenderTexture.active = dest;

		fxMaterial.SetTexture("_MainTex", source);

		GL.PushMatrix();
		GL.LoadOrtho(); // Note: z value of vertices don't make a difference because we are using ortho projection

		fxMaterial.SetPass(passNr);

		GL.Begin(GL.QUADS);
		
		GL.MultiTexCoord2(0, 0.0f, 0.0f);
		GL.Vertex3(0.0f, 0.0f, 3.0f);
		
		GL.MultiTexCoord2(0, 1.0f, 0.0f);
		GL.Vertex3(1.0f, 0.0f, 2.0f);
		
		GL.MultiTexCoord2(0, 1.0f, 1.0f);
		GL.Vertex3(1.0f, 1.0f, 1.0f);
		
		GL.MultiTexCoord2(0, 0.0f, 1.0f);
		GL.Vertex3(0.0f, 1.0f, 0.0f);
		
		GL.End();
		GL.PopMatrix();
	}
}
