// Stand-in for ProceduralToolkit's MeshDraft (namespace ProceduralToolkit): a mesh under
// construction as plain lists of vertices, triangles, normals, UVs and colours, turned into an
// engine Mesh by ToMesh. Only the members the client calls.
using System.Collections.Generic;
using UnityEngine;

namespace ProceduralToolkit
{
    /// <summary>
    /// Vertex data lists of a mesh being built. Each channel other than vertices and triangles is
    /// either empty or holds one entry per vertex.
    /// </summary>
    public class MeshDraft
    {
        public string name = "";
        public List<Vector3> vertices = new List<Vector3>();
        public List<int> triangles = new List<int>();
        public List<Vector3> normals = new List<Vector3>();
        public List<Vector2> uv = new List<Vector2>();
        public List<Vector2> uv2 = new List<Vector2>();
        public List<Vector2> uv3 = new List<Vector2>();
        public List<Vector2> uv4 = new List<Vector2>();
        public List<Color> colors = new List<Color>();

        /// <summary>
        /// Appends draft; its triangle indices are shifted past the vertices already here.
        /// </summary>
        public MeshDraft Add(MeshDraft draft)
        {
            int offset = vertices.Count;
            foreach (var index in draft.triangles)
            {
                triangles.Add(index + offset);
            }
            vertices.AddRange(draft.vertices);
            normals.AddRange(draft.normals);
            uv.AddRange(draft.uv);
            uv2.AddRange(draft.uv2);
            uv3.AddRange(draft.uv3);
            uv4.AddRange(draft.uv4);
            colors.AddRange(draft.colors);
            return this;
        }

        /// <summary>
        /// Moves every vertex by vector.
        /// </summary>
        public MeshDraft Move(Vector3 vector)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                vertices[i] += vector;
            }
            return this;
        }

        /// <summary>
        /// A new Mesh holding the draft's data; its bounds are computed from the vertices.
        /// </summary>
        public Mesh ToMesh()
        {
            var mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.normals = normals.ToArray();
            mesh.uv = uv.ToArray();
            mesh.uv2 = uv2.ToArray();
            mesh.uv3 = uv3.ToArray();
            mesh.uv4 = uv4.ToArray();
            mesh.colors = colors.ToArray();
            return mesh;
        }

        /// <summary>
        /// One triangle a, b, c with its face normal, facing the side from which a, b, c run
        /// clockwise (the engine's front face).
        /// </summary>
        public static MeshDraft Triangle(Vector3 vertex0, Vector3 vertex1, Vector3 vertex2)
        {
            var normal = Vector3.Cross(vertex1 - vertex0, vertex2 - vertex0).normalized;
            var draft = new MeshDraft();
            draft.name = "Triangle";
            draft.vertices.AddRange(new[] { vertex0, vertex1, vertex2 });
            draft.normals.AddRange(new[] { normal, normal, normal });
            draft.uv.AddRange(new[] { new Vector2(0, 0), new Vector2(0.5f, 1), new Vector2(1, 0) });
            draft.triangles.AddRange(new[] { 0, 1, 2 });
            return draft;
        }

        /// <summary>
        /// A flat grid in the XZ plane from the origin to (xSize, 0, zSize), facing up, with
        /// xSegments by zSegments quads of two triangles; UVs run from 0 to 1 across it.
        /// </summary>
        public static MeshDraft Plane(float xSize = 1, float zSize = 1, int xSegments = 1, int zSegments = 1)
        {
            xSegments = Mathf.Max(1, xSegments);
            zSegments = Mathf.Max(1, zSegments);
            float xStep = xSize / xSegments;
            float zStep = zSize / zSegments;

            var draft = new MeshDraft();
            draft.name = "Plane";
            for (int z = 0; z <= zSegments; z++)
            {
                for (int x = 0; x <= xSegments; x++)
                {
                    draft.vertices.Add(new Vector3(x * xStep, 0f, z * zStep));
                    draft.normals.Add(Vector3.up);
                    draft.uv.Add(new Vector2((float)x / xSegments, (float)z / zSegments));
                }
            }

            int row = xSegments + 1;
            for (int z = 0; z < zSegments; z++)
            {
                for (int x = 0; x < xSegments; x++)
                {
                    int i00 = z * row + x;
                    int i10 = i00 + 1;
                    int i01 = i00 + row;
                    int i11 = i01 + 1;
                    // clockwise seen from above, so the faces point up
                    draft.triangles.AddRange(new[] { i00, i01, i11, i00, i11, i10 });
                }
            }
            return draft;
        }
    }
}
