/*
 * Describes a box-shaped map zone of Size whose minimum corner is the transform position. It
 * rasters that box into a GroundWidthHeight square grid of ground cells. Each cell first gets a
 * ground id and speed from the dominant terrain texture. Nearby WBVisibilityGroup,
 * WBMovementSpeedModifier and WBRoads objects then overlay visibility, speed and road flags. The
 * zone also reads and writes splat-map weights of its "ground" child's material, which FixBorders
 * uses to copy the edge pixels of its left and bottom neighbours. Gizmos show the zone, its
 * neighbour links and the rastered grid.
 */
using UnityEngine;
using System.Collections.Generic;
using static UKImageVectorization;
using System.Linq;
using System;
using TalGameCommon.Data.Map;

[SelectionBase]
public class WBZone : MonoBehaviour {

    public AssetTerrainDb AssetTerrainDb;

    /// <summary>
    /// Neighbour zones. All four are drawn as gizmo lines, but FixBorders only reads Left and
    /// Bottom.
    /// </summary>
    public WBZone NextDoorLeft;
    public WBZone NextDoorRight;
    public WBZone NextDoorTop;
    public WBZone NextDoorBottom;

    public Vector3 Size;
    /// <summary>
    /// Number of raster cells along each side of the square grid.
    /// </summary>
    public int GroundWidthHeight;
    public bool IsGizmoWireCube;

    /// <summary>
    /// Tolerance passed to WBRoads.ContainsPoint when marking road cells.
    /// </summary>
    public float RoadRasterDelta = 0.5f;

    public GizmoColorModeType GizmoColorMode;

    public enum GizmoColorModeType {
        NONE,
        GRID,
        GROUND_ID,
        VISIBILITY_GROUP
    }

    public Zone.BiomeType Biome;
    [Tooltip("This is the ground that gets used below roads and other removing stuff")]
    public Color BiomeEmptyGroundColor;

    public string OpportunitySolved;

    /// <summary>
    /// NonSerialized, so these grid coordinates are not saved with the scene and must be set at
    /// runtime.
    /// </summary>
    [NonSerialized] public int ZoneX;
    [NonSerialized] public int ZoneY;

    /// <summary>
    /// Because the transform position is the minimum corner, the centre is position + Size/2.
    /// </summary>
    public Bounds Area {
        get {
            return new Bounds(transform.position + Size / 2, Size);
        }
    }

    /// <summary>
    /// The step uses the smaller of Size.x and Size.z, so the grid stays square and the longer side
    /// is only partly covered. For example, Size 100x80 with 40 cells gives step 2, which covers
    /// 80x80.
    /// </summary>
    public ZoneGround RasterZoneGround() {
        Vector3 stepSize = Vector3.one * Mathf.Min(Size.x, Size.z) / GroundWidthHeight;
        Vector3 offsetX = new Vector3(stepSize.x, 0, 0);
        Vector3 offsetY = new Vector3(0, 0, stepSize.z);

        ZoneGround typeArr = new ZoneGround(GroundWidthHeight, GroundWidthHeight, new ZoneGround.Type() {
            GroundId = 0,  // no ground, will be later overlaid if another entity needs raster informations
            VisibilityGroup = 0 // no visibility group
        });

        Terrain terrain = transform.GetComponentInChildren<Terrain>();
        // A coarse distance prefilter. Only objects within twice the zone's diagonal of its origin
        // are tested per cell.
        var visGroups = FindObjectsOfType<WBVisibilityGroup>().Where(it => Vector3.Distance(it.transform.position, transform.position) < Size.magnitude * 2).ToArray();
        var movGroups = FindObjectsOfType<WBMovementSpeedModifier>().Where(it => Vector3.Distance(it.transform.position, transform.position) < Size.magnitude * 2).ToArray();
        var roads = FindObjectsOfType<WBRoads>().Where(it => it.Intersects(it.Area)).ToArray();

        for (int x = 0; x < GroundWidthHeight; x++) {
            for(int y = 0; y < GroundWidthHeight; y++) {
                // Cell centre. Because stepSize comes from Vector3.one, the added half step also
                // raises the sample point's height by step/2.
                Vector3 at = transform.position + stepSize / 2 + x * offsetX + y * offsetY;

                ZoneGround.Type type = typeArr.GetTypeAt(x, y);
                // Uses the child Terrain when present; otherwise it samples the splat maps of the
                // "ground" mesh.
                String groundName = terrain != null ? terrain.GetTerrainMainTextureAt(at, MainTexWeight) : GetGroundMainTextureAt(at, MainTexWeight);

                AssetTerrain assetTerrain = AssetTerrainDb.FindByName(groundName);
                type.GroundId = assetTerrain.GroundId;
                type.MovementSpeedModifier = assetTerrain.MovementSpeedModifier;

                // Overlays run in order: visibility groups, then movement groups, then roads. A
                // later match overwrites an earlier one, so a road's speed wins over a movement
                // polygon's speed in the same cell.
                foreach (var it in visGroups) {
                    Polygon2DCollider poly = it.GetComponent<Polygon2DCollider>();

                    if (poly != null && poly.ContainsPoint(at)) {
                        type.VisibilityGroup = it.VisibilityGroupForExport;
                        type.HasGrass = true;
                    }
                }

                foreach (var it in movGroups) {
                    Polygon2DCollider poly = it.GetComponent<Polygon2DCollider>();

                    if (poly != null && poly.ContainsPoint(at)) {
                        type.MovementSpeedModifier = it.MovementSpeedModifier;
                    }
                }

                foreach (var it in roads) {
                    if (it != null && it.ContainsPoint(at, RoadRasterDelta)) {
                        type.MovementSpeedModifier = it.MovementSpeedModifier;
                        type.HasRoad = true;
                    }
                }

                typeArr.SetTypeAt(x, y, type);
            }
        }

        return typeArr;
    }

    /// <summary>
    /// Ignores height by moving the point to the box centre's y before the containment test.
    /// </summary>
    public bool ContainsPosition(Vector3 pos) {
        pos.y = Area.center.y;
        return Area.Contains(pos);
    }

    /// <summary>
    /// Requires a direct child named "ground" with a MeshRenderer.
    /// </summary>
    private GameObject GetGround() {
        return transform.Find("ground").gameObject;
    }

    /// <summary>
    /// Maps the point into splat-pixel coordinates and returns the name of the texture whose splat
    /// channel is strongest there. Each splat texture packs four channels, so channel i is read
    /// from splat i/4, component i%4, and names _Tex{i}. For example, i=5 reads the green channel
    /// of the second splat.
    /// </summary>
    private string GetGroundMainTextureAt(Vector3 worldPos, Func<Texture2D, float, float> texWeight) {
        Material mat = GetGround().GetComponent<MeshRenderer>().sharedMaterial;

        Vector3 localPos = transform.InverseTransformPoint(worldPos);

        Texture2D texSplat0 = mat.GetTexture("_TexSplat0") as Texture2D;
        Texture2D texSplat1 = mat.GetTexture("_TexSplat1") as Texture2D;
        int splatCount = (int)mat.GetFloat("_SplatCount");

        // The pixel coordinates come from texSplat0's size and are also used to sample texSplat1.
        int x = (int)UKMathHelper.MapIntoRange(localPos.x, 0, Size.x, 0, texSplat0.width - 1);
        int y = (int)UKMathHelper.MapIntoRange(localPos.z, 0, Size.z, 0, texSplat0.height - 1);

        Color[] splatColors = new[] {
            texSplat0.GetPixel(x, y),
            texSplat1 != null ? texSplat1.GetPixel(x, y) : new Color(0, 0, 0, 0)
        };

        // If every weight is zero, index 0 is kept and _Tex0 is returned.
        float maxValue = 0;
        int maxIndex = 0;

        for (int i = 0; i < splatCount; i++) {
            Color color = splatColors[i / 4];

            float v = color[i % 4];

            if (v > maxValue) {
                maxValue = v;
                maxIndex = i;
            }
        }

        Texture2D tex = (mat.GetTexture("_Tex" + maxIndex) as Texture2D);

        return tex.name;
    }

    /// <summary>
    /// Scales a splat weight by the matching terrain asset's SplatWeightFactor. If the lookup
    /// throws, the unscaled weight is returned.
    /// </summary>
    private float MainTexWeight(Texture2D tex, float splatWeight) {
        try {
            AssetTerrain terrain = AssetTerrainDb.FindByTex(tex);

            return terrain.SplatWeightFactor * splatWeight;
        } catch {
            return splatWeight;
        }
    }

    /// <summary>
    /// Draws the zone box in red and a blue line to each assigned neighbour, both ends shifted by
    /// (-3, 0, -3).
    /// </summary>
    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position + Size / 2, Size);

        // draw connections
        Vector3 offset = new Vector3(-3, 0, -3);
        Gizmos.color = Color.blue;

        if (NextDoorLeft != null) {
            Gizmos.DrawLine(transform.position + offset, NextDoorLeft.transform.position + offset);
        }

        if (NextDoorRight != null) {
            Gizmos.DrawLine(transform.position + offset, NextDoorRight.transform.position + offset);
        }

        if (NextDoorTop != null) {
            Gizmos.DrawLine(transform.position + offset, NextDoorTop.transform.position + offset);
        }

        if (NextDoorBottom != null) {
            Gizmos.DrawLine(transform.position + offset, NextDoorBottom.transform.position + offset);
        }
    }

    /// <summary>
    /// Always draws a faint box 10% larger than the zone. Colour modes rerun the full
    /// RasterZoneGround on every gizmo pass, so the cost grows with GroundWidthHeight squared and
    /// the number of scene objects scanned.
    /// </summary>
    private void OnDrawGizmos() {
        Gizmos.color = Color.gray.SetA(0.25f);
        Gizmos.DrawWireCube(transform.position + Size / 2, Size * 1.1f);

        if (GizmoColorMode == GizmoColorModeType.NONE) {
            return;
        }

        if (GroundWidthHeight > 0) {
            Vector3 stepSize = Vector3.one * Mathf.Min(Size.x, Size.z) / GroundWidthHeight;
            Vector3 offsetX = new Vector3(stepSize.x, 0, 0);
            Vector3 offsetY = new Vector3(0, 0, stepSize.z);

            // Shrinks only the drawn cube size to 95%, leaving gaps between cells. The offsets
            // were taken before the shrink, so the spacing stays the full step.
            stepSize *= 0.95f;

            ZoneGround typeArr = RasterZoneGround();

            for (int x = 0; x < GroundWidthHeight; x++) {
                for (int y = 0; y < GroundWidthHeight; y++) {
                    Vector3 at = transform.position + stepSize / 2 + x * offsetX + y * offsetY;

                    ZoneGround.Type type = typeArr.GetTypeAt(x, y);

                    switch (GizmoColorMode) {
                        case GizmoColorModeType.GRID:
                            Gizmos.color = Color.blue;
                            break;
                        case GizmoColorModeType.GROUND_ID:
                            Gizmos.color = UKColor.ById(type.GroundId);
                            break;
                        case GizmoColorModeType.VISIBILITY_GROUP:
                            // Cells with no visibility group (0) are skipped. Inside the switch,
                            // continue moves on to the next y.
                            if (type.VisibilityGroup == 0) {
                                continue;
                            }

                            Gizmos.color = UKColor.ById(type.VisibilityGroup);
                            break;
                    }

                    if (IsGizmoWireCube) {
                        Gizmos.DrawWireCube(at, stepSize);
                    } else {
                        Gizmos.DrawCube(at, stepSize);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads one pixel's weights keyed by texture. Channel j of splat i belongs to texs[i*4+j].
    /// Null splats and channels past texs.Length are skipped, and a texture listed twice keeps its
    /// later channel's weight.
    /// </summary>
    public Dictionary<Texture2D, float> GetWeightsAt(int x, int y, Texture2D[] splatTexs, Texture2D[] texs) {
        Dictionary<Texture2D, float> weights = new Dictionary<Texture2D, float>();

        for (int i = 0; i < splatTexs.Length; i++) {
            Texture2D splatTex = splatTexs[i];

            if (splatTex == null) {
                continue;
            }

            Color color = splatTex.GetPixel(x, y);

            for (int j = 0; j < 4; j++) {
                int index = i * 4 + j;

                if (index < texs.Length) {
                    float weight = color[j];
                    Texture2D tex = texs[index];

                    weights[tex] = weight;
                }
            }
        }

        return weights;
    }

    /// <summary>
    /// Writes back only the channels whose texture appears in weights; other channels keep their
    /// values. SetPixel only stages the change, and the caller must call Apply, as FixBorders does.
    /// </summary>
    public void SetWeightsAt(int x, int y, Texture2D[] splatTexs, Texture2D[] texs, Dictionary<Texture2D, float> weights) {
        for (int i = 0; i < splatTexs.Length; i++) {
            Texture2D splatTex = splatTexs[i];

            if (splatTex == null) {
                continue;
            }

            Color color = splatTex.GetPixel(x, y);

            for (int j = 0; j < 4; j++) {
                int index = i * 4 + j;

                if (index < texs.Length) {
                    Texture2D tex = texs[index];

                    if (weights.ContainsKey(tex)) {
                        float weight = weights[tex];

                        color[j] = weight;
                    }
                }
            }

            splatTex.SetPixel(x, y, color);
        }
    }

    /// <summary>
    /// Returns both splat textures, the second possibly null, plus the _SplatCount layer textures
    /// from the ground material.
    /// </summary>
    public UKTuple<Texture2D[], Texture2D[]> GetSplatsAndColors() {
        Material mat = GetGround().GetComponent<MeshRenderer>().sharedMaterial;

        Texture2D texSplat0 = mat.GetTexture("_TexSplat0") as Texture2D;
        Texture2D texSplat1 = mat.GetTexture("_TexSplat1") as Texture2D;
        int splatCount = (int)mat.GetFloat("_SplatCount");

        Texture2D[] splatTexs = new[] { texSplat0, texSplat1 };
        Texture2D[] texs = new Texture2D[splatCount];

        for (int i = 0; i < splatCount; i++) {
            texs[i] = mat.GetTexture("_Tex" + i) as Texture2D;
        }

        return new UKTuple<Texture2D[], Texture2D[]>(splatTexs, texs);
    }

    /// <summary>
    /// Makes this zone's left column and bottom row match the neighbouring edges. Weights are
    /// matched by texture identity, so only layers present in both zones are copied. Apply uploads
    /// the changed pixels afterwards.
    /// </summary>
    public void FixBorders() {
        Material mat = GetGround().GetComponent<MeshRenderer>().sharedMaterial;
        Texture2D texSplat0 = mat.GetTexture("_TexSplat0") as Texture2D;
        Texture2D texSplat1 = mat.GetTexture("_TexSplat1") as Texture2D;

        var mainSplatsAndColors = GetSplatsAndColors();

        if (NextDoorLeft != null) {
            // dx=0, dy=1 walks this zone's column x=0, and odx=width-1 reads the left neighbour's
            // last column.
            FixBorder(NextDoorLeft, texSplat0, mainSplatsAndColors, 0, 1, texSplat0.width - 1, 0);
        }

        if (NextDoorBottom != null) {
            // dx=1, dy=0 walks row y=0. It reads the bottom neighbour's row width-1, which is its
            // top row when the splat map is square.
            FixBorder(NextDoorBottom, texSplat0, mainSplatsAndColors, 1, 0, 0, texSplat0.width - 1);
        }

        if (texSplat0 != null) {
            texSplat0.Apply();
        }

        if (texSplat1 != null) {
            texSplat1.Apply();
        }
    }

    /// <summary>
    /// For each i below this zone's splat height, copies the neighbour's pixel at (dx*i+odx,
    /// dy*i+ody) into this zone's pixel (dx*i, dy*i). For example, the left border with i=3 reads
    /// (width-1, 3) into (0, 3).
    /// </summary>
    void FixBorder(WBZone other, Texture2D mainSplat0, UKTuple<Texture2D[], Texture2D[]> mainSplatsAndColors, int dx, int dy, int odx, int ody) {
        var otherSplatsAndColors = other.GetSplatsAndColors();

        for (int i = 0; i < mainSplat0.height; i++) {
            int x = dx * i;
            int y = dy * i;

            int tx = x + odx;
            int ty = y + ody;

            var weights = other.GetWeightsAt(tx, ty, otherSplatsAndColors.a, otherSplatsAndColors.b);

            SetWeightsAt(x, y, mainSplatsAndColors.a, mainSplatsAndColors.b, weights);
        }
    }

}
