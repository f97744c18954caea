/*
 * Turns a camera's frame into a full-screen cloud effect. OnRenderImage builds four rays from the
 * camera to the far-plane corners, packs them into a matrix and passes them to Mat with the camera
 * position, height settings and sample distance. CustomGraphicsBlit then draws one quad with that
 * material into the destination. OnDrawGizmos draws the same four rays in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CloudCamera : UKMonoBehaviour
{
	/// <summary>
	/// Rebuilt on every frame: row 0 is top-left, row 1 top-right, row 2 bottom-right, row 3
	/// bottom-left, each a world-space ray from the camera to that far-plane corner.
	/// </summary>
	Matrix4x4 frustumCorners = Matrix4x4.identity;
	public Material Mat = null;
	public float SampleDist;
	public float Height = 0;
	public float HeightScale = 8;

	// Use this for initialization
	void Start ()
	{
		GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
	}

	/// <summary>
	/// Repeats the corner math from OnRenderImage so the rays can be seen in the Scene view:
	/// magenta for the two top corners, yellow for the two bottom ones.
	/// </summary>
	void OnDrawGizmos()
	{
		float near = GetComponent<Camera>().nearClipPlane;
		float far = GetComponent<Camera>().farClipPlane;
		float fov = GetComponent<Camera>().fieldOfView;
		float aspect = GetComponent<Camera>().aspect;
	
		float halfFov = fov * 0.5f;
		Vector3 toRight = GetComponent<Camera>().transform.right * near * Mathf.Tan (halfFov * Mathf.Deg2Rad) * aspect;
		Vector3 toTop = GetComponent<Camera>().transform.up * near * Mathf.Tan (halfFov * Mathf.Deg2Rad);

		Vector3 TL = (GetComponent<Camera>().transform.forward * near - toRight + toTop);
		// All four corner rays have the same length at the near plane, so one scale stretches each
		// to the far plane. With near 0.3, far 1000, fov 60 and aspect 1, tan 30° ≈ 0.577, so
		// toRight and toTop are each about 0.173 long, TL ≈ 0.387 long and camScale ≈ 0.387 × 1000
		// / 0.3 ≈ 1291.
		float camScale = TL.magnitude * far / near;
		
		TL.Normalize(); TL *= camScale;
		
		Vector3 TR = (GetComponent<Camera>().transform.forward * near + toRight + toTop);
		TR.Normalize(); TR *= camScale;
		Vector3 TL2 = (GetComponent<Camera>().transform.forward * near + toRight - toTop);
		TL2.Normalize(); TL2 *= camScale;
		Vector3 TR2 = (GetComponent<Camera>().transform.forward * near - toRight - toTop);
		TR2.Normalize(); TR2 *= camScale;
		
		Vector3 org = CachedTransform.position;
		Gizmos.color = Color.magenta;
		Gizmos.DrawLine(org, org + TL);
		Gizmos.DrawLine(org, org + TR);
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(org, org + TR2);
		Gizmos.DrawLine(org, org + TL2);
	}
	
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		frustumCorners = Matrix4x4.identity;
			
		float near = GetComponent<Camera>().nearClipPlane;
		float far = GetComponent<Camera>().farClipPlane;
		float fov = GetComponent<Camera>().fieldOfView;
		float aspect = GetComponent<Camera>().aspect;
		
		float halfFov = fov * 0.5f;
		Vector3 toRight = GetComponent<Camera>().transform.right * near * Mathf.Tan (halfFov * Mathf.Deg2Rad) * aspect;
		Vector3 toTop = GetComponent<Camera>().transform.up * near * Mathf.Tan (halfFov * Mathf.Deg2Rad);
		
		Vector3 TL = (GetComponent<Camera>().transform.forward * near - toRight + toTop);
		float camScale = TL.magnitude * far / near;
		
		TL.Normalize(); TL *= camScale;
		
		Vector3 TR = (GetComponent<Camera>().transform.forward * near + toRight + toTop);
		TR.Normalize(); TR *= camScale;
		// Despite its name, TL2 points right and down (bottom-right), and TR2 below points left
		// and down (bottom-left).
		Vector3 TL2 = (GetComponent<Camera>().transform.forward * near + toRight - toTop);
		TL2.Normalize(); TL2 *= camScale;
		Vector3 TR2 = (GetComponent<Camera>().transform.forward * near - toRight - toTop);
		TR2.Normalize(); TR2 *= camScale;
		
		frustumCorners.SetRow(0, TL);
		frustumCorners.SetRow(1, TR);
		frustumCorners.SetRow(2, TL2);
		frustumCorners.SetRow(3, TR2);

		Mat.SetMatrix("_FrustumCornersWS", frustumCorners);
		Mat.SetVector("_CameraWS", GetComponent<Camera>().transform.position);
		// y holds the reciprocal of HeightScale. A HeightScale of 0 gives float infinity rather
		// than an exception.
		Mat.SetVector("_Y", new Vector4(Height, 1.0f / HeightScale));
		Mat.SetFloat("_SampleDistance", SampleDist);

		CustomGraphicsBlit(source, destination, Mat, 0);
	}
	
	/// <summary>
	/// Draws one quad covering the whole target with the given pass of fxMaterial, with source
	/// bound as _MainTex. Each vertex's z is the row of _FrustumCornersWS that holds the ray for
	/// that corner: BL 3, BR 2, TR 1, TL 0.
	/// </summary>
	static void CustomGraphicsBlit (RenderTexture source, RenderTexture dest, Material fxMaterial, int passNr)
	{
		RenderTexture.active = dest;
			
		fxMaterial.SetTexture("_MainTex", source);
			
		GL.PushMatrix();
		GL.LoadOrtho();	// Note: z value of vertices don't make a difference because we are using ortho projection
		fxMaterial.SetPass(passNr);
			
		GL.Begin(GL.QUADS);
			
		GL.MultiTexCoord2(0, 0.0f, 0.0f);
		GL.Vertex3(0.0f, 0.0f, 3.0f); // BL
			
		GL.MultiTexCoord2(0,1.0f, 0.0f);
		GL.Vertex3(1.0f, 0.0f, 2.0f); // BR
			
		GL.MultiTexCoord2(0, 1.0f, 1.0f);
		GL.Vertex3(1.0f, 1.0f, 1.0f); // TR
			
		GL.MultiTexCoord2(0, 0.0f, 1.0f);
		GL.Vertex3(0.0f, 1.0f, 0.0f); // TL
					
		GL.End();
		GL.PopMatrix();
	}
}
