/*
 * Builds and draws a ground mesh in the XZ plane from the Polygon2DCollider's hull. The mesh is a
 * white triangulated fill plus a strip along the edge that shades to black at a copy of the
 * outline moved inward by Border. Refresh rebuilds only when the collider's Changes counter
 * differs from the last build, and it frees the old mesh first. Update draws the current mesh
 * every frame. Build errors are logged, not thrown.
 */
using System.Collections.Generic;
using System.Linq;
using ProceduralToolkit;
using UnityEngine;
using UnityEngine.U2D;
using Color = UnityEngine.Color;

/// <summary>
/// Renders a ground mesh with a shaded border from a polygon collider
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Polygon2DCollider))]
public class GroundPatch : MonoBehaviour {
    private Mesh mesh;
    private Polygon2DCollider polyCollider;
    public Vector3 Offset;

    public float Border = 1;

    public int Stats_Points;
    public int Stats_Vertices;

    public Material Material;

    public SingleUnityLayer RenderLayer;

    void Awake() {
        polyCollider = GetComponent<Polygon2DCollider>();
    }

    void Start() {
        Refresh();
    }

    /// <summary>
    /// Starts at 0, so the first build happens only once the collider reports a Changes value other
    /// than 0.
    /// </summary>
    private int lastRefreshChanges = 0;

    public void Refresh() {
        // The counter is stored before building, so a build that throws is not retried until the
        // collider changes again.
        if (polyCollider.Changes == lastRefreshChanges) return;
        lastRefreshChanges = polyCollider.Changes;

        try {
            // Frees the previous mesh, so at most one mesh is held at a time.
            Cleanup();

            Stats_Points = 0;
            Stats_Vertices = 0;

            #region mesh generation

            var md = new MeshDraft();

            // Fewer than three hull points leave the draft empty, and an empty mesh is built.
            if (polyCollider.HullInLocalSpace != null && polyCollider.HullInLocalSpace.Count >= 3) {
                //inner fill

                var tris = polyCollider.Triangulate();
                tris.Foreach(tri => {
                    // Passing vertices 0, 2, 1 reverses the winding of each triangle from the
                    // triangulation.
                    var tmp = MeshDraft.Triangle(
                        tri[0],
                        tri[2],
                        tri[1]
                    );
                    for (int i = 0; i < 3; i++) tmp.colors.Add(Color.white);
                    md.Add(tmp);
                });


                //outer border
                
                // we wanted a black border for highlighting when shrunk, but it would be rather an overlay
                var insetColor = Color.black;

                var innerArea = polyCollider.HullInLocalSpace;
                // A clockwise hull is reversed, so the border is always built from the same
                // winding, which the inward direction below depends on.
                if (polyCollider.IsClockwise()) {
                    innerArea = new List<Vector2>();
                    for (int ii = polyCollider.HullInLocalSpace.Count-1; ii >= 0; ii--) {
                        innerArea.Add(polyCollider.HullInLocalSpace[ii]);
                    }
                }

                var inset = new List<Vector3>();

                // move all points towards the inside
                var normalZ = new Vector3(0,1,0);
                for (int i = 0; i < innerArea.Count; i++) {
                    // for each vertex, we have 3 points... prev, current, and next one
                    var a = innerArea.GetWrapped(i - 1);
                    var b = innerArea.GetWrapped(i + 0);
                    var c = innerArea.GetWrapped(i + 1);

                    var a3 = new Vector3(a.x, 0, a.y);
                    var b3 = new Vector3(b.x, 0, b.y);
                    var c3 = new Vector3(c.x, 0, c.y);

                    // Crossing an edge's direction with up gives its perpendicular in XZ; e.g.
                    // direction (1,0,0) crossed with (0,1,0) is (0,0,1).
                    var abu = Vector3.Cross((b3 - a3).normalized, normalZ);
                    var bcu = Vector3.Cross((c3 - b3).normalized, normalZ);

                    // The two edge perpendiculars are averaged into the corner's bisector, and the
                    // point moves Border against it. At sharp corners the strip is therefore
                    // narrower than Border.
                    var centeredInner = (abu + bcu).normalized;

                    inset.Add(b3 - centeredInner * Border);
                }

                // create quads between inset and inner area
                for (int i = 0; i < innerArea.Count; i++) {
                    // Each hull edge and its inset edge form a quad of two triangles, white on the
                    // hull side and black on the inset side, so vertex colors blend across the
                    // strip.
                    var ia = innerArea.GetWrapped(i);
                    var ib = innerArea.GetWrapped(i + 1);

                    var ia3 = new Vector3(ia.x, 0, ia.y);
                    var ib3 = new Vector3(ib.x, 0, ib.y);

                    var aa3 = inset.GetWrapped(i);
                    var bb3 = inset.GetWrapped(i + 1);

                    var td = MeshDraft.Triangle(
                        ia3,
                        ib3,
                        aa3
                    );
                    td.colors.Add(Color.white);
                    td.colors.Add(Color.white);
                    td.colors.Add(insetColor);
                    md.Add(td);

                    td = MeshDraft.Triangle(
                        ib3,
                        bb3,
                        aa3
                    );
                    td.colors.Add(Color.white);
                    td.colors.Add(insetColor);
                    td.colors.Add(insetColor);
                    md.Add(td);
                }
            }

            // Offset moves every vertex after the whole draft is built.
            md.Move(Offset);
            mesh = md.ToMesh();

            var rect = polyCollider.CalculateEnclosingAABBInLocalSpace();
            // Bounds come from the collider's box mapped to XZ with a height of 1, not from the
            // vertices.
            mesh.bounds = new Bounds(rect.center.SwizzleX0Y(), rect.size.SwizzleX0Y().SetY(1));

            mesh.RecalculateNormals();

            #endregion
        }
        catch (System.Exception ex) {
            Debug.LogException(ex, gameObject);
        }
    }

    private void Cleanup() {
        if (mesh != null) {
            // The editor, including edit mode where this component also runs, destroys the mesh
            // immediately; builds use Destroy.
            if (Application.isEditor) DestroyImmediate(mesh);
            else Destroy(mesh);
            mesh = null;
        }
    }

    // non-caching
    void Update() {
        if (mesh != null) {
            // Drawn each frame at the transform's position and rotation; nothing is drawn while no
            // mesh exists.
            Graphics.DrawMesh(mesh, transform.position, transform.rotation, Material, RenderLayer.LayerIndex);
        }
    }
}
