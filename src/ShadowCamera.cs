/*
 * Copies MainCamera's transform and projection onto this camera just before culling, so both
 * cameras see the same view. OnPostRender then removes the replacement shader. The camera
 * component is fetched lazily in both callbacks.
 */
using UnityEngine;

/// <summary>
/// Renders shadows by following the main camera with a replacement shader.
/// </summary>
[RequireComponent(typeof(Camera))]
public class ShadowCamera : MonoBehaviour {

	public Camera MainCamera;
	Camera _camera;

	public Shader ReplacementShader;

	void OnPreCull() {
		if (_camera == null) {
			this._camera = GetComponent<Camera>();
		}

		// Without a MainCamera, this camera keeps its own settings but still renders with the
		// replacement shader.
		if (MainCamera != null) {

			this._camera.transform.position = MainCamera.transform.position;
			this._camera.transform.rotation = MainCamera.transform.rotation;
			this._camera.transform.localScale = MainCamera.transform.localScale;

			this._camera.aspect = MainCamera.aspect;
			this._camera.nearClipPlane = MainCamera.nearClipPlane;
			this._camera.farClipPlane = MainCamera.farClipPlane;

			this._camera.orthographic = MainCamera.orthographic;
			this._camera.orthographicSize = MainCamera.orthographicSize;

		    this._camera.fieldOfView = MainCamera.fieldOfView;
		}

		// The replacement tag passed here is null.
		_camera.SetReplacementShader(ReplacementShader, null);
	}

	void OnPostRender() {
		if (_camera == null) {
			this._camera = GetComponent<Camera>();
		}
		// Undoes the replacement after this camera has rendered.
		_camera.ResetReplacementShader();
	}
}
