/*
 * Builds one mesh of grass quads scattered over a polygon collider's area and draws it every
 * frame. Refresh rebuilds only when the collider's change counter differs from the last one seen.
 * It destroys the old mesh and walks each usable grass config over a grid spanning the collider's
 * world bounds. It keeps the points inside the polygon and appends one quad per point through
 * AddGrass into shared vertex, UV, triangle and colour lists. Update then submits the finished
 * mesh at this object's transform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Polygon2DCollider))]
public class GrassPatch : MonoBehaviour {

    /// <summary>
    /// Owned by this component: Cleanup destroys it before each rebuild, and Update draws it only
    /// while it is non-null.
    /// </summary>
    private Mesh mesh;
    private Polygon2DCollider polyCollider;

    /// <summary>
    /// Reset at the start of each rebuild; counts quads added, with Stats_Vertices growing by four
    /// per quad.
    /// </summary>
    public int Stats_Points;
    public int Stats_Vertices;
    public bool IsStoreDebugPoints;
    /// <summary>
    /// Local-space roots, filled only while IsStoreDebugPoints is set and drawn by
    /// OnDrawGizmosSelected.
    /// </summary>
    public List<Vector3> DebugPoints = new List<Vector3>();
    /// <summary>
    /// Budget shared by all configs together; once it is spent, later configs add nothing.
    /// </summary>
    public int MaxGrassParts = 10000;

    public GrassPatchConfig Config;
    public float Scale = 1f;

    [Range(0f, 10f)]
    public float Density = 1f;

    public int Seed;
    public Material Material;
    public SingleUnityLayer RenderLayer;

    [NonSerialized]
    public bool _IsUpdatingEachFrame;
    /// <summary>
    /// Starts at 0, so a collider whose Changes counter is still 0 produces no mesh.
    /// </summary>
    private int lastRefreshChanges = 0;

    /// <summary>
    /// Caches the collider before Start calls Refresh, which depends on it.
    /// </summary>
    void Awake() {
        this.polyCollider = GetComponent<Polygon2DCollider>();
    }

    void Start() {
        Refresh();
    }

    /// <summary>
    /// Appends one upright quad centred horizontally on root and turned by rot. For example, size
    /// (2, 3) gives corners at x = -1 and 1 and heights 0 and 3 before rotation.
    /// </summary>
    private void AddGrass(Vector3 root, Vector2 size, Quaternion rot, ref List<Vector3> vertices, ref List<Vector2> uv, ref List<int> triangles, Vector2 uvMin, Vector2 uvMax, ref List<Color> colors) {
        Stats_Points++;
        Stats_Vertices += 4;
        // Index of the first new vertex; the triangle indices below are offsets from it.
        int preIndex = vertices.Count;

        float width = size.x;
        float height = size.y;

        float halfWidth = width / 2f;

        vertices.Add(root + rot * new Vector3(-halfWidth, 0, 0));
        vertices.Add(root + rot * new Vector3(halfWidth, 0, 0));
        vertices.Add(root + rot * new Vector3(halfWidth, height, 0));
        vertices.Add(root + rot * new Vector3(-halfWidth, height, 0));

        // Bottom corners get alpha 0 and top corners alpha 1, so the quad carries a vertical alpha
        // gradient in its vertex colours.
        colors.Add(new Color(1f, 1f, 1f, 0f));
        colors.Add(new Color(1f, 1f, 1f, 0f));
        colors.Add(new Color(1f, 1f, 1f, 1f));
        colors.Add(new Color(1f, 1f, 1f, 1f));

        uv.Add(new Vector2(uvMin.x, uvMin.y));
        uv.Add(new Vector2(uvMax.x, uvMin.y));
        uv.Add(new Vector2(uvMax.x, uvMax.y));
        uv.Add(new Vector2(uvMin.x, uvMax.y));

        // Two triangles, 0-2-1 and 0-3-2, share the 0–2 diagonal and are wound the same way.
        triangles.Add(preIndex);
        triangles.Add(preIndex + 2);
        triangles.Add(preIndex + 1);
        triangles.Add(preIndex);
        triangles.Add(preIndex + 3);
        triangles.Add(preIndex + 2);
    }

    public void Refresh() {
        // Nothing changed on the collider since the last build, so the current mesh is kept.
        if (polyCollider.Changes == lastRefreshChanges) {
            return;
        }
        // Recorded before building, so a build that throws is not retried until the collider
        // changes again.
        lastRefreshChanges = polyCollider.Changes;

        try {
            DebugPoints.Clear();

            Cleanup();

            mesh = new Mesh();
            Stats_Points = 0;
            Stats_Vertices = 0;

            var vertices = new List<Vector3>();
            var uv = new List<Vector2>();
            var triangles = new List<int>();
            var colors = new List<Color>();

            var bounds = polyCollider.CalculateBoundsInWorldSpace();


            // Offset added to Seed for each config. It grows before the skip test, so disabling
            // one config does not shift the random sequence of the configs after it.
            int randomSeed = 0;
            int pointsToCalc = MaxGrassParts;
            // Counts grid cells across all configs and is never reset, so the every-nth thinning
            // continues from one config into the next.
            int j = 0;

            if (Config != null) {
                foreach (GrassPatchConfig.GrassConfig grassConfig in Config.Configs) {

                    UnityEngine.Random.InitState(Seed + randomSeed);
                    randomSeed += 120191;

                    if (Density * grassConfig.Density <= 0f ||
                        grassConfig.IsDisabled ||
                        pointsToCalc <= 0) {
                        continue;
                    }

                    // Grid spacing in world units. For example, Density 1 and config density 0.5
                    // give stepsize 4, and bounds 10 wide then give CeilToInt(10 / 4) = 3 columns
                    // over X, with rows counted the same way over Z.
                    float stepsize = 2f / (Density * grassConfig.Density);
                    int stepsW = stepsize > 0f ? Mathf.CeilToInt(bounds.size.x / stepsize) : 1;
                    int stepsH = stepsize > 0f ? Mathf.CeilToInt(bounds.size.z / stepsize) : 1;

                    // Keeps only every nth grid cell for the current quality level; nth = 1 keeps
                    // all of them.
                    int nth = QualitySettingsExtension.Current.GrassDrawNth;

                    for (int i = 0; i < stepsW && pointsToCalc > 0; i++) {
                        for (int k = 0; k < stepsH && pointsToCalc > 0; k++) {
                            j++;
                            // With nth = 2, only cells where j is even go on.
                            if (j % nth != 0) {
                                continue;
                            }


                            // Drawn for every kept cell before the containment test, so rejected
                            // points still advance the random sequence.
                            Quaternion rot = Quaternion.Euler(
                                new Vector3(
                                    grassConfig.Rotation.x + UnityEngine.Random.Range(-1f, 1f) * grassConfig.RotationVariance.x,
                                    grassConfig.Rotation.y + UnityEngine.Random.Range(-1f, 1f) * grassConfig.RotationVariance.y,
                                    grassConfig.Rotation.z + UnityEngine.Random.Range(-1f, 1f) * grassConfig.RotationVariance.z)
                                );

                            // add root
                            float ofs = (k % 2 == 0) ? 0f : stepsize / 2f;

                            // Odd rows are shifted by half a step, which gives a staggered
                            // pattern: with stepsize 4, row k = 1 starts 2 units further along X.
                            // Y stays at bounds.min.y.
                            Vector3 root = bounds.min + new Vector3(i * stepsize + ofs, 0f, k * stepsize);
                            // A random point anywhere in the bounds replaces the grid point, but
                            // there is still one per kept cell, so the number of attempts is
                            // unchanged.
                            if (grassConfig.IsRandom) {
                                root = CalcRandomInBounds(bounds);
                            }
                            root += new Vector3(
                                UnityEngine.Random.Range(-1f, 1f) * grassConfig.PositionVariance.x,
                                UnityEngine.Random.Range(-1f, 1f) * grassConfig.PositionVariance.y,
                                UnityEngine.Random.Range(-1f, 1f) * grassConfig.PositionVariance.z);

                            // Tested in world space, then converted to local space and flattened
                            // to y = 0, because the mesh is drawn at this object's transform.
                            if (polyCollider.ContainsPoint(root)) {
                                root = this.transform.InverseTransformPoint(root);
                                root = root.SetY(0);

                                var size = new Vector2(grassConfig.Size.x + UnityEngine.Random.Range(-1f, 1f) * grassConfig.SizeVariance.x, grassConfig.Size.y + UnityEngine.Random.Range(-1f, 1f) * grassConfig.SizeVariance.y);


                                if (IsStoreDebugPoints) {
                                    DebugPoints.Add(root);
                                }
                                // Final quad size is the jittered size times the patch Scale times
                                // the config Scale.
                                AddGrass(
                                        root,
                                        size * Scale * grassConfig.Scale,
                                        rot,
                                        ref vertices,
                                        ref uv,
                                        ref triangles,
                                        grassConfig.UVMin,
                                        grassConfig.UVMax,
                                        ref colors
                                        );

                                pointsToCalc -= 1;
                                // The warning fires only once; the loop conditions then stop all
                                // remaining work.
                                if (pointsToCalc == 0) {
                                    Debug.LogWarning("too many grass parts", this.gameObject);
                                }
                            }
                        }
                    }
                }
            }

            // Assigned even when Config is null, which leaves an empty mesh.
            mesh.vertices = vertices.ToArray();
            mesh.uv = uv.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.colors = colors.ToArray();

            mesh.RecalculateNormals();
            Rect rect = polyCollider.CalculateEnclosingAABBInLocalSpace();
            // Bounds come from the collider's local rectangle, mapped into 3D with SwizzleX0Y and
            // given a height of Scale * 10, rather than from the vertices.
            mesh.bounds = new Bounds(rect.center.SwizzleX0Y(), rect.size.SwizzleX0Y().SetY(Scale * 10));
        } catch (Exception e) {
            // Errors are logged against this object, and the mesh keeps whatever was assigned
            // before the failure.
            Debug.LogException(e, this.gameObject);
        }
    }

    /// <summary>
    /// Uniform point in the box, using three Random.value draws per call.
    /// </summary>
    Vector3 CalcRandomInBounds(Bounds b) {
        return new Vector3(
                UKMathHelper.MapIntoRange(UnityEngine.Random.value, 0f, 1f, b.min.x, b.max.x),
                UKMathHelper.MapIntoRange(UnityEngine.Random.value, 0f, 1f, b.min.y, b.max.y),
                UKMathHelper.MapIntoRange(UnityEngine.Random.value, 0f, 1f, b.min.z, b.max.z));
    }

    void OnDrawGizmosSelected() {
        Gizmos.color = Color.magenta;
        foreach (Vector3 point in DebugPoints) {
            // Stored points are local, so they are turned back into world space for drawing.
            Gizmos.DrawSphere(this.transform.TransformPoint(point), 0.1f);
        }
    }

    private void Cleanup() {
        if (mesh != null) {
            // Destroy cannot be used in edit mode, so the editor path destroys immediately.
            if (Application.isEditor) {
                DestroyImmediate(mesh);
            } else {
                Destroy(mesh);
            }
            mesh = null;
        }
    }

    void Update() {
        if (mesh != null) {
            // Graphics.DrawMesh submits the mesh for the current frame only, so it must be called
            // every frame.
            Graphics.DrawMesh(mesh, transform.position, transform.rotation, Material, RenderLayer.LayerIndex);
        }
    }

}
