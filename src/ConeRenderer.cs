/*
 * Builds a flat fan mesh for a cone sector and rebuilds it every frame, in edit mode as well.
 * Start creates the mesh and hands it to the MeshFilter. UpdateConeMesh then refills the reused
 * vertex, UV and index lists by sweeping the ConeStart-to-ConeEnd vector around the Y axis across
 * ConeAngleInDeg in StepSizeDeg steps. OnDestroy frees the mesh.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode()]
public class ConeRenderer : MonoBehaviour
{
    public Vector3 ConeStart;
    public Vector3 ConeEnd;
    public float ConeAngleInDeg;
    public float StepSizeDeg;

    Mesh coneMesh;

    UKList<Vector3> vs = new UKList<Vector3>();
    UKList<int> tris = new UKList<int>();
    UKList<Vector2> uvs = new UKList<Vector2>();

    /// <summary>
    /// Rotates radius about the Y axis by yRotationDeg and offsets it from start, so the point
    /// keeps the height of radius.
    /// </summary>
    Vector3 PointOnYCircle(Vector3 start, Vector3 radius, float yRotationDeg)
    {
        return start + Quaternion.Euler(0, yRotationDeg, 0) * radius;
    }

    /// <summary>
    /// Treats the 2D input as the XZ plane, rotates there, and returns the rotated X and Z.
    /// </summary>
    Vector2 PointOnYCircle(Vector2 start, Vector2 radius, float yRotationDeg)
    {
        var p = PointOnYCircle(new Vector3(start.x, 0, start.y), new Vector3(radius.x, 0, radius.y), yRotationDeg);
        return new Vector2(p.x, p.z);
    }

    private void Start()
    {
        coneMesh = new Mesh();
        GetComponent<MeshFilter>().sharedMesh = coneMesh;
        UpdateConeMesh();
    }

    private void OnDestroy()
    {
        if (coneMesh != null)
        {
            // Destroy is only allowed in play mode; in the editor the mesh has to be removed with
            // DestroyImmediate.
            if (Application.isPlaying)
                Destroy(coneMesh);
            else
                DestroyImmediate(coneMesh);
        }
    }

    private void UpdateConeMesh()
    {
        vs.Clear();
        tris.Clear();
        uvs.Clear();
        // A zero or negative angle leaves every list empty, so the mesh below is cleared to
        // nothing.
        if (ConeAngleInDeg > 0)
        {
            float halfAngle = ConeAngleInDeg / 2;

            vs.Add(ConeStart);
            // The apex maps to the UV centre, and each rim UV lies on a 0.5-radius circle around
            // it, rotated by the same angle as its vertex.
            uvs.Add(new Vector2(0.5f, 0.5f));
            var CenterUV = uvs[0];
            var UVHelper = new Vector2(0f, 0.5f);

            foreach (float angle in UKMathHelper.EnumValuesBetween(-halfAngle, halfAngle, StepSizeDeg))
            {
                vs.Add(PointOnYCircle(ConeStart, ConeEnd - ConeStart, angle));
                uvs.Add(PointOnYCircle(CenterUV, UVHelper, angle));
            }

            // Fan around vertex 0: n swept angles give n + 1 vertices and n - 1 triangles, so 3
            // angles yield (0,1,2) and (0,2,3).
            for (int i = 1; i <= vs.Count - 2; i++)
            {
                tris.Add(0);
                tris.Add(i);
                tris.Add(i + 1);
            }
        }
        coneMesh.Clear();
        coneMesh.vertices = vs.ToArray();
        coneMesh.uv = uvs.ToArray();
        coneMesh.triangles = tris.ToArray();
        coneMesh.RecalculateNormals();
    }

    private void Update()
    {
        UpdateConeMesh();
    }
}
