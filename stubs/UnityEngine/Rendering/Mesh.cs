// Part of the engine stand-in: Mesh, BoneWeight and CombineInstance. A mesh keeps its vertex data,
// sub-mesh triangles, skinning data and bounds; RecalculateBounds/RecalculateNormals and
// CombineMeshes compute for real, so what is written reads back as the engine gives it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
        public float weight0 { get; set; }
        public float weight1 { get; set; }
        public float weight2 { get; set; }
        public float weight3 { get; set; }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] vertexData = new Vector3[0];
        Vector3[] normalData = new Vector3[0];
        Vector2[] uvData = new Vector2[0];
        Vector2[] uv2Data = new Vector2[0];
        Vector2[] uv3Data = new Vector2[0];
        Vector2[] uv4Data = new Vector2[0];
        Color[] colorData = new Color[0];
        BoneWeight[] boneWeightData = new BoneWeight[0];
        Matrix4x4[] bindposeData = new Matrix4x4[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Mesh()
        {
        }

        public Bounds bounds { get; set; }

        public int vertexCount {
            get { return vertexData.Length; }
        }

        public Vector3[] vertices {
            get { return (Vector3[])vertexData.Clone(); }
            set { vertexData = Copy(value); }
        }

        public Vector3[] normals {
            get { return (Vector3[])normalData.Clone(); }
            set { normalData = Copy(value); }
        }

        public Vector2[] uv {
            get { return (Vector2[])uvData.Clone(); }
            set { uvData = Copy(value); }
        }

        public Vector2[] uv2 {
            get { return (Vector2[])uv2Data.Clone(); }
            set { uv2Data = Copy(value); }
        }

        public Vector2[] uv3 {
            get { return (Vector2[])uv3Data.Clone(); }
            set { uv3Data = Copy(value); }
        }

        public Vector2[] uv4 {
            get { return (Vector2[])uv4Data.Clone(); }
            set { uv4Data = Copy(value); }
        }

        public Color[] colors {
            get { return (Color[])colorData.Clone(); }
            set { colorData = Copy(value); }
        }

        public BoneWeight[] boneWeights {
            get { return (BoneWeight[])boneWeightData.Clone(); }
            set { boneWeightData = Copy(value); }
        }

        public Matrix4x4[] bindposes {
            get { return (Matrix4x4[])bindposeData.Clone(); }
            set { bindposeData = Copy(value); }
        }

        /// <summary>All sub-meshes' triangles in order; setting them makes one sub-mesh and recalculates the bounds, as the engine does.</summary>
        public int[] triangles {
            get {
                var all = new List<int>();
                foreach (var s in subMeshes) {
                    all.AddRange(s);
                }
                return all.ToArray();
            }
            set {
                var tris = Copy(value);
                CheckIndices(tris);
                subMeshes = new List<int[]> { tris };
                RecalculateBounds();
            }
        }

        public int subMeshCount {
            get { return subMeshes.Count; }
            set {
                if (value < 1) {
                    value = 1;
                }
                subMeshes = new List<int[]>(subMeshes);
                while (subMeshes.Count < value) {
                    subMeshes.Add(new int[0]);
                }
                if (subMeshes.Count > value) {
                    subMeshes.RemoveRange(value, subMeshes.Count - value);
                }
            }
        }

        static T[] Copy<T>(T[] source)
        {
            return source == null ? new T[0] : (T[])source.Clone();
        }

        void CheckIndices(int[] tris)
        {
            if (tris.Length % 3 != 0) {
                throw new ArgumentException("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
            }
            foreach (int i in tris) {
                if (i < 0 || i >= vertexData.Length) {
                    throw new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + tris.Length + ", VertexCount: " + vertexData.Length);
                }
            }
        }

        /// <summary>A separate mesh with the same data (MeshFilter.mesh copies with this).</summary>
        internal Mesh Copy()
        {
            var copy = (Mesh)MemberwiseCloneObject();
            copy.subMeshes = new List<int[]>(subMeshes);
            return copy;
        }

        public void Clear()
        {
            vertexData = new Vector3[0];
            normalData = new Vector3[0];
            uvData = new Vector2[0];
            uv2Data = new Vector2[0];
            uv3Data = new Vector2[0];
            uv4Data = new Vector2[0];
            colorData = new Color[0];
            boneWeightData = new BoneWeight[0];
            subMeshes = new List<int[]> { new int[0] };
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (vertexData.Length == 0) {
                bounds = new Bounds();
                return;
            }
            Vector3 min = vertexData[0], max = vertexData[0];
            foreach (var v in vertexData) {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            var b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        /// <summary>Area-weighted face normals summed per vertex and normalised.</summary>
        public void RecalculateNormals()
        {
            var result = new Vector3[vertexData.Length];
            foreach (var tris in subMeshes) {
                for (int i = 0; i + 2 < tris.Length; i += 3) {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    Vector3 n = Vector3.Cross(vertexData[b] - vertexData[a], vertexData[c] - vertexData[a]);
                    result[a] += n;
                    result[b] += n;
                    result[c] += n;
                }
            }
            for (int i = 0; i < result.Length; ++i) {
                result[i] = result[i].normalized;
            }
            normalData = result;
        }

        /// <summary>Appends the meshes (transformed by their matrices when <paramref name="useMatrices"/>) into this one,
        /// as one sub-mesh or one sub-mesh per instance.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            // Unity's CombineMeshes gives mergeSubMeshes and useMatrices a default of true, but
            // here both must always be passed.
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var uvs2 = new List<Vector2>();
            var uvs3 = new List<Vector2>();
            var uvs4 = new List<Vector2>();
            var cols = new List<Color>();
            var weights = new List<BoneWeight>();
            var subs = new List<int[]>();
            var merged = new List<int>();
            bool anyNormals = false, anyUv = false, anyUv2 = false, anyUv3 = false, anyUv4 = false, anyColors = false, anyWeights = false;
            foreach (var ci in combine) {
                var m = ci.mesh;
                if (m == null) {
                    continue;
                }
                anyNormals |= m.normalData.Length > 0;
                anyUv |= m.uvData.Length > 0;
                anyUv2 |= m.uv2Data.Length > 0;
                anyUv3 |= m.uv3Data.Length > 0;
                anyUv4 |= m.uv4Data.Length > 0;
                anyColors |= m.colorData.Length > 0;
                anyWeights |= m.boneWeightData.Length > 0;
            }
            foreach (var ci in combine) {
                var m = ci.mesh;
                if (m == null) {
                    continue;
                }
                int offset = verts.Count;
                int n = m.vertexData.Length;
                Matrix4x4 matrix = ci.transform;
                for (int i = 0; i < n; ++i) {
                    verts.Add(useMatrices ? matrix.MultiplyPoint3x4(m.vertexData[i]) : m.vertexData[i]);
                    if (anyNormals) {
                        Vector3 nn = i < m.normalData.Length ? m.normalData[i] : Vector3.zero;
                        norms.Add(useMatrices ? matrix.MultiplyVector(nn).normalized : nn);
                    }
                    if (anyUv) uvs.Add(i < m.uvData.Length ? m.uvData[i] : Vector2.zero);
                    if (anyUv2) uvs2.Add(i < m.uv2Data.Length ? m.uv2Data[i] : Vector2.zero);
                    if (anyUv3) uvs3.Add(i < m.uv3Data.Length ? m.uv3Data[i] : Vector2.zero);
                    if (anyUv4) uvs4.Add(i < m.uv4Data.Length ? m.uv4Data[i] : Vector2.zero);
                    if (anyColors) cols.Add(i < m.colorData.Length ? m.colorData[i] : Color.white);
                    if (anyWeights) weights.Add(i < m.boneWeightData.Length ? m.boneWeightData[i] : new BoneWeight());
                }
                int sub = Math.Max(0, Math.Min(ci.subMeshIndex, m.subMeshes.Count - 1));
                var tris = m.subMeshes[sub];
                var shifted = new int[tris.Length];
                for (int i = 0; i < tris.Length; ++i) {
                    shifted[i] = tris[i] + offset;
                }
                if (mergeSubMeshes) {
                    merged.AddRange(shifted);
                } else {
                    subs.Add(shifted);
                }
            }
            vertexData = verts.ToArray();
            normalData = norms.ToArray();
            uvData = uvs.ToArray();
            uv2Data = uvs2.ToArray();
            uv3Data = uvs3.ToArray();
            uv4Data = uvs4.ToArray();
            colorData = cols.ToArray();
            boneWeightData = weights.ToArray();
            subMeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : (subs.Count > 0 ? subs : new List<int[]> { new int[0] });
            RecalculateBounds();
        }
    }
}
