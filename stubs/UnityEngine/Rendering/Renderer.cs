// Part of the engine stand-in: Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer,
// LineRenderer, SpriteRenderer), MeshFilter, TextMesh, Light, Projector and SkinQuality, LightShadows.
// They hold their values and draw nothing. Renderer.material/materials and MeshFilter.mesh give the
// object its own copy on first use, as the engine does; Renderer.bounds is the mesh's bounds in world
// space.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        int instancedFor;    // instance id that owns copies of the materials (a clone of this renderer does not)

        public bool enabled { get; set; } = true;

        public Material sharedMaterial {
            get { return shared.Length > 0 ? shared[0] : null; }
            set {
                if (shared.Length == 0) {
                    shared = new Material[1];
                }
                shared[0] = value;
            }
        }

        public Material[] sharedMaterials {
            get { return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>The first material, copied for this renderer on first use.</summary>
        public Material material {
            get {
                OwnMaterials();
                return shared.Length > 0 ? shared[0] : null;
            }
            set {
                sharedMaterial = value;
            }
        }

        public Material[] materials {
            get {
                OwnMaterials();
                return (Material[])shared.Clone();
            }
            set {
                sharedMaterials = value;
            }
        }

        void OwnMaterials()
        {
            if (instancedFor == GetInstanceID()) {
                return;
            }
            instancedFor = GetInstanceID();
            for (int i = 0; i < shared.Length; ++i) {
                if (shared[i] != null) {
                    var copy = new Material(shared[i]);
                    copy.name = shared[i].name + " (Instance)";
                    shared[i] = copy;
                }
            }
        }

        /// <summary>The world-space box around what the renderer draws.</summary>
        public Bounds bounds {
            get {
                Bounds local;
                if (!LocalBounds(out local) || transform == null) {
                    return new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);
                }
                return Transformed(local, transform.localToWorldMatrix);
            }
        }

        internal virtual bool LocalBounds(out Bounds local)
        {
            var filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null) {
                local = filter.sharedMesh.bounds;
                return true;
            }
            local = new Bounds();
            return false;
        }

        internal static Bounds Transformed(Bounds local, Matrix4x4 m)
        {
            Vector3 min = local.min, max = local.max;
            var result = new Bounds(m.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; ++i) {
                result.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            }
            return result;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bone2 = 2,
        Bone4 = 4
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Transform[] boneList = new Transform[0];

        public Mesh sharedMesh { get; set; }

        public Transform rootBone { get; set; }

        public SkinQuality quality { get; set; }

        public Transform[] bones {
            get { return (Transform[])boneList.Clone(); }
            set { boneList = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        }

        /// <summary>
        /// Bones and rootBone are not applied here. The box is always the mesh's stored bounds
        /// carried through this renderer's own transform, so it does not follow a posed skeleton as
        /// the engine's skinned bounds do.
        /// </summary>
        internal override bool LocalBounds(out Bounds local)
        {
            local = sharedMesh != null ? sharedMesh.bounds : new Bounds();
            return sharedMesh != null;
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];

        Color startColor = Color.white;
        Color endColor = Color.white;

        public void SetVertexCount(int count)
        {
            Array.Resize(ref positions, Math.Max(0, count));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length) {
                throw new IndexOutOfRangeException("LineRenderer.SetPosition index out of bounds!");
            }
            positions[index] = position;
        }

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public sealed class MeshFilter : Component
    {
        int ownedFor;    // instance id that owns a copy of the mesh (a clone of this filter does not)

        public Mesh sharedMesh { get; set; }

        /// <summary>The mesh, copied for this filter on first use; setting it makes it the filter's own.</summary>
        public Mesh mesh {
            get {
                if (ownedFor != GetInstanceID()) {
                    ownedFor = GetInstanceID();
                    if (sharedMesh == null) {
                        sharedMesh = new Mesh();
                    } else {
                        var copy = sharedMesh.Copy();
                        copy.name = sharedMesh.name + " Instance";
                        sharedMesh = copy;
                    }
                }
                return sharedMesh;
            }
            set {
                sharedMesh = value;
                ownedFor = GetInstanceID();
            }
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";

        public Color color { get; set; } = Color.white;
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public LightShadows shadows { get; set; }
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
    }
}
