// Part of the engine stand-in: Camera and its enums (CameraClearFlags, DepthTextureMode,
// TransparencySortMode). Nothing is rendered, but the projection is real: WorldToScreenPoint,
// ScreenToWorldPoint, ScreenPointToRay, the viewport conversions and the view/projection matrices
// follow the camera's transform, field of view or orthographic size, clip planes and the pixel size
// of its target texture or of the Screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public enum TransparencySortMode
    {
        Default = 0,
        Perspective = 1,
        Orthographic = 2
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();

        float aspectOverride = -1f;

        public Camera()
        {
            lock (all) {
                all.Add(this);
            }
        }

        /// <summary>The first enabled camera tagged "MainCamera" on an active object, oldest first.</summary>
        public static Camera main {
            get {
                lock (all) {
                    all.RemoveAll(c => !c);
                    foreach (var cam in all) {
                        if (cam.enabled && cam.gameObject != null && cam.gameObject.activeInHierarchy && cam.CompareTag("MainCamera")) {
                            return cam;
                        }
                    }
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public DepthTextureMode depthTextureMode { get; set; }
        public TransparencySortMode transparencySortMode { get; set; }

        /// <summary>Width over height of the target (texture or screen) unless set.</summary>
        public float aspect {
            get { return aspectOverride > 0f ? aspectOverride : (float)pixelWidth / pixelHeight; }
            set { aspectOverride = value; }
        }

        int pixelWidth {
            get { return targetTexture != null ? Math.Max(1, targetTexture.width) : Screen.width; }
        }

        int pixelHeight {
            get { return targetTexture != null ? Math.Max(1, targetTexture.height) : Screen.height; }
        }

        /// <summary>Renders in the engine; nothing is drawn here.</summary>
        public void Render()
        {
        }

        /// <summary>
        /// These do nothing and keep no state here. In Unity, RenderWithShader renders the camera
        /// with the replacement shader, and SetReplacementShader makes later renders use it until
        /// ResetReplacementShader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag)
        {
        }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
        }

        public void ResetReplacementShader()
        {
        }

        /// <summary>Copies the camera settings (and the transform's position, rotation and scale) from another camera.</summary>
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            targetTexture = other.targetTexture;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            depthTextureMode = other.depthTextureMode;
            transparencySortMode = other.transparencySortMode;
            aspectOverride = other.aspectOverride;
            if (transform != null && other.transform != null) {
                transform.position = other.transform.position;
                transform.rotation = other.transform.rotation;
                transform.localScale = other.transform.localScale;
            }
        }

        // --- projection ----------------------------------------------------------------------

        Vector3 Position {
            get { return transform != null ? transform.position : Vector3.zero; }
        }

        Quaternion Rotation {
            get { return transform != null ? transform.rotation : Quaternion.identity; }
        }

        /// <summary>World to camera space, camera looking down -Z (the OpenGL convention the engine uses).</summary>
        public Matrix4x4 worldToCameraMatrix {
            // The matrix is rebuilt from the transform on every read and has no setter here. In
            // Unity, worldToCameraMatrix and projectionMatrix can also be assigned to override the
            // computed values.
            get {
                Matrix4x4 m = Matrix4x4.TRS(Position, Rotation, Vector3.one).inverse;
                m.m20 = -m.m20;
                m.m21 = -m.m21;
                m.m22 = -m.m22;
                m.m23 = -m.m23;
                return m;
            }
        }

        public Matrix4x4 projectionMatrix {
            get {
                var m = new Matrix4x4();
                float n = nearClipPlane, f = farClipPlane;
                if (orthographic) {
                    float h = orthographicSize, w = h * aspect;
                    m.m00 = 1f / w;
                    m.m11 = 1f / h;
                    m.m22 = -2f / (f - n);
                    m.m23 = -(f + n) / (f - n);
                    m.m33 = 1f;
                } else {
                    float cot = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
                    m.m00 = cot / aspect;
                    m.m11 = cot;
                    m.m22 = -(f + n) / (f - n);
                    m.m23 = -2f * f * n / (f - n);
                    m.m32 = -1f;
                }
                return m;
            }
        }

        /// <summary>A camera-space point (x right, y up, z forward) from a viewport point (0..1) at distance z.</summary>
        Vector3 ViewportToLocal(Vector3 viewport)
        {
            float nx = viewport.x * 2f - 1f;
            float ny = viewport.y * 2f - 1f;
            float halfH = orthographic ? orthographicSize : viewport.z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            return new Vector3(nx * halfH * aspect, ny * halfH, viewport.z);
        }

        /// <summary>
        /// This is private here, as are ScreenToViewportPoint and ViewportPointToRay below, while
        /// Unity exposes all three as public Camera methods.
        /// </summary>
        Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(Rotation) * (position - Position);
            if (orthographic) {
                float h = orthographicSize;
                return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
            }
            float t = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float z = local.z;
            if (Math.Abs(z) < 1e-6f) {
                z = z < 0f ? -1e-6f : 1e-6f;
            }
            return new Vector3(local.x / (z * t * aspect) * 0.5f + 0.5f, local.y / (z * t) * 0.5f + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return Position + Rotation * ViewportToLocal(position);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        /// <summary>The ray from the near plane through the screen point (parallel to the view for an orthographic camera).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic) {
                return new Ray(origin, Rotation * Vector3.forward);
            }
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(origin, far - origin);
        }
    }
}
