/*
 * Builds three coverage maps, one each for roads, content-removal polygons and grass patches, and
 * answers queries about whether a pixel or world position is covered. Process sizes the maps from
 * zone count times pixels per zone and clears them to black. It stamps filled circles along every
 * road under a WBRoot and fills each removal or grass polygon by testing pixel centers, then
 * copies the buffers into textures. The static queries go through the lazily found Instance and
 * read the Color arrays, not the textures, so they need arrays that Process has filled. World x
 * and z scale to pixel x and y with no offset, so world (0,0,0) lands on pixel (0,0).
 */
using UnityEngine;
using System.Linq;

public class MapGeneratorStepRemoveMap : MapGeneratorStepAbstract
{
    /// <summary>
    /// Cached scene instance that the Instance getter fills on first use.
    /// </summary>
    private static MapGeneratorStepRemoveMap instance;

    public Texture2D RemoveMapRemoveColliders;
    public Texture2D RemoveMapRoads;
    public Texture2D RemoveMapGras;

    /// <summary>
    /// Row-major buffers indexed y * Width + x. Process writes them and every query reads them.
    /// </summary>
    [HideInInspector]
    public Color[] RemoveMapPixelsRemoveColliders;
    [HideInInspector]
    public Color[] RemoveMapPixelsRoads;
    [HideInInspector]
    public Color[] RemoveMapPixelsGras;
    /// <summary>
    /// Width and Height are set by Process as zones times ZoneSizePixels, and every bounds check
    /// uses them.
    /// </summary>
    public int Width;
    public int Height;

    /// <summary>
    /// The raster delta is the step passed to PathTool.Rasterize. The remove radius is added to
    /// half of each road's width.
    /// </summary>
    public float Param_RoadRasterDelta = 1;
    public float Param_RoadRemoveRadius = 3;
    public Color Param_RoadColor = Color.red;
    public Color Param_RemoveColliderColor = Color.yellow;
    public Color Param_GrasColor = Color.green;

    /// <summary>
    /// Searches the scene when the cache is null, which includes a destroyed object. If none is
    /// found it returns null, and every static query then answers false.
    /// </summary>
    public static MapGeneratorStepRemoveMap Instance
    {
        get
        {
            if (instance == null)
                instance = Object.FindObjectOfType<MapGeneratorStepRemoveMap>();
            return instance;
        }
    }

    public override bool IsEnabled()
    {
        return true;
    }

    /// <summary>
    /// Pixels per world unit. For example, 256 pixels per zone over 128 world units per zone gives
    /// 2.
    /// </summary>
    private float pixelPerWorld
    {
        get
        {
            return Input_Generator.ZoneSizePixels / Input_Generator.ZoneSizeWorld;
        }
    }

    /// <summary>
    /// Scales by pixelPerWorld, keeps x and z, drops height and rounds to the nearest pixel. With
    /// scale 2, (10.3, 5, 4.7) becomes (20.6, 9.4) and then (21, 9). The result may lie outside the
    /// map, so callers check bounds.
    /// </summary>
    public UKTuple<int, int> WorldToPixel(Vector3 pos)
    {
        Vector3 pixel = pixelPerWorld * pos;
        return new UKTuple<int, int>(Mathf.RoundToInt(pixel.x), Mathf.RoundToInt(pixel.z));
    }

    /// <summary>
    /// Returns the world position of a pixel's center by adding half a pixel. With scale 2, pixel
    /// (3,4) gives (1.5, 0, 2) + (0.25, 0, 0.25) = (1.75, 0, 2.25).
    /// </summary>
    public Vector3 PixelToWorld(int x, int y)
    {
        return new Vector3((float)x, 0f, (float)y) / pixelPerWorld + new Vector3(0.5f / pixelPerWorld, 0f, 0.5f / pixelPerWorld);
    }

    /// <summary>
    /// Writes one pixel and silently ignores positions that fall outside the map.
    /// </summary>
    private void SetPixelByWorld(Vector3 worldPos, Color c, Color[] buffer)
    {
        UKTuple<int, int> pixel = WorldToPixel(worldPos);
        if (pixel.x >= 0 && pixel.x < Width && pixel.y >= 0 && pixel.y < Height)
        {
            buffer[pixel.y * Width + pixel.x] = c;
        }
    }

    /// <summary>
    /// The radius is turned into pixels by truncation: 2.7 world units at scale 2 is 5.4, so 5
    /// pixels. Each covered pixel is overwritten, not blended, and pixels off the map are skipped.
    /// </summary>
    private void SetPixelCircleByWorld(Vector3 worldPos, float radius, Color c, Color[] buffer)
    {
        UKTuple<int, int> pixel = WorldToPixel(worldPos);
        foreach (UKTuple<int, int> point in UKRasterization.CircleFilled(pixel.x, pixel.y, (int)(radius * pixelPerWorld)))
        {
            if (point.x >= 0 && point.x < Width && point.y >= 0 && point.y < Height)
            {
                buffer[point.y * Width + point.x] = c;
            }
        }
    }

    /// <summary>
    /// True only when the collider and road buffers both hold pixels. The grass buffer is not part
    /// of this test.
    /// </summary>
    public static bool IsGenerated()
    {
        return Instance != null && Instance.RemoveMapPixelsRemoveColliders != null && Instance.RemoveMapPixelsRemoveColliders.Length > 0 && Instance.RemoveMapPixelsRoads != null && Instance.RemoveMapPixelsRoads.Length > 0;
    }
    
    /// <summary>
    /// A pixel counts as set when its brightest RGB channel exceeds 0.1, so the black fill reads as
    /// clear. The enabled maps are tested in the order colliders, grass, roads, and the first hit
    /// returns true. Coordinates off the map are never removed.
    /// </summary>
    public static bool IsPixelRemoved(int x, int y, bool checkRemoveColliders, bool checkRoads, bool checkGras)
    {
        if (Instance == null)
            return false;
        if (x >= 0 && x < Instance.Width && y >= 0 && y < Instance.Height)
        {
            if (checkRemoveColliders && Instance.RemoveMapPixelsRemoveColliders != null && Instance.RemoveMapPixelsRemoveColliders[y * Instance.Width + x].maxColorComponent > 0.1f)
                return true;
            if (checkGras && Instance.RemoveMapPixelsGras != null && Instance.RemoveMapPixelsGras[y * Instance.Width + x].maxColorComponent > 0.1f)
                return true;
            if (checkRoads && Instance.RemoveMapPixelsRoads != null && Instance.RemoveMapPixelsRoads[y * Instance.Width + x].maxColorComponent > 0.1f)
                return true;
            return false;
        }
        else
        {
            return false;
        }
    }

    public static bool IsWorldRemoved(Vector3 worldPos, bool checkRemoveColliders, bool checkRoads, bool checkGras)
    {
        if (Instance == null)
            return false;
        var coord = Instance.WorldToPixel(worldPos);
        var x = coord.x;
        var y = coord.y;
        return IsPixelRemoved(x, y, checkRemoveColliders, checkRoads, checkGras);
    }

    /// <summary>
    /// Unlike IsPixelRemoved, this tests closeness to Param_RoadColor within 0.1 via ColorDist
    /// rather than plain brightness.
    /// </summary>
    public static bool IsWorldOnRoad(Vector3 worldPos)
    {
        if (Instance == null)
            return false;
        var coord = Instance.WorldToPixel(worldPos);
        var x = coord.x;
        var y = coord.y;
        if (x >= 0 && x < Instance.Width && y >= 0 && y < Instance.Height)
        {
            return MapGeneratorHelper.ColorDist(Instance.RemoveMapPixelsRoads[y * Instance.Width + x], Instance.Param_RoadColor) <= 0.1f;
        }
        return false;
    }

    /// <summary>
    /// Scans the polygon's world bounds, widened by one pixel on every side to absorb rounding. It
    /// tests each pixel's center against the polygon.
    /// </summary>
    private void SetPixelPolygonByWorld(Polygon2DCollider polygon, Color c, Color[] buffer)
    {
        Bounds bounds = polygon.CalculateBoundsInWorldSpace();
        UKTuple<int, int> min = WorldToPixel(bounds.min);
        UKTuple<int, int> max = WorldToPixel(bounds.max);
        for (int y = min.y - 1; y <= max.y + 1; y++)
            for (int x = min.x - 1; x <= max.x + 1; x++)
            {
                Vector3 pix = PixelToWorld(x, y);
                if (x >= 0 && x < Width && y >= 0 && y < Height && polygon.ContainsPoint(pix))
                {
                    // Adds the color instead of assigning it, so pixels where polygons overlap
                    // accumulate color.
                    buffer[y * Width + x] += c;
                }
            }
    }

    public override void Process()
    {
        Width = (int)Input_ZonesX * Input_Generator.ZoneSizePixels;
        Height = (int)Input_ZonesY * Input_Generator.ZoneSizePixels;

        // GetPixels on the fresh texture yields an array of Width * Height entries, which is then
        // cleared to black.
        RemoveMapRemoveColliders = new Texture2D(Width, Height, TextureFormat.ARGB32, false);
        RemoveMapPixelsRemoveColliders = RemoveMapRemoveColliders.GetPixels();
        for (int i = 0; i < RemoveMapPixelsRemoveColliders.Length; i++)
        {
            RemoveMapPixelsRemoveColliders[i] = Color.black;
        }

        RemoveMapRoads = new Texture2D(Width, Height, TextureFormat.ARGB32, false);
        RemoveMapPixelsRoads = RemoveMapRoads.GetPixels();
        for (int i = 0; i < RemoveMapPixelsRoads.Length; i++)
        {
            RemoveMapPixelsRoads[i] = Color.black;
        }

        RemoveMapGras = new Texture2D(Width, Height, TextureFormat.ARGB32, false);
        RemoveMapPixelsGras = RemoveMapGras.GetPixels();
        for (int i = 0; i < RemoveMapPixelsGras.Length; i++)
        {
            RemoveMapPixelsGras[i] = Color.black;
        }

        // Only roads, removal areas and grass patches under a WBRoot are drawn. Each road point is
        // stamped with radius Param_RoadRemoveRadius + WidthPath / 2, so width 4 and radius 3
        // cover 5 world units.
        foreach (WBRoads roads in Object.FindObjectsOfType<WBRoads>().Where(it => it.GetComponentInParent<WBRoot>() != null).ToList())
        {
            foreach (PathTool pathTool in roads.EnumRoadParts())
            {
                foreach (Vector2 pos in pathTool.Rasterize(Param_RoadRasterDelta))
                {
                    SetPixelCircleByWorld(InGameUnits.InGameToUnity(pos, 0f), Param_RoadRemoveRadius + roads.WidthPath / 2f, Param_RoadColor, RemoveMapPixelsRoads);
                }
            }
        }

        foreach (WBRemoveContent removeContent in Object.FindObjectsOfType<WBRemoveContent>().Where(it => it.GetComponentInParent<WBRoot>() != null).ToList())
        {
            Polygon2DCollider polygon = removeContent.GetComponent<Polygon2DCollider>();
            SetPixelPolygonByWorld(polygon, Param_RemoveColliderColor, RemoveMapPixelsRemoveColliders);
        }

        foreach (GrassPatch grassPatch in Object.FindObjectsOfType<GrassPatch>().Where(it => it.GetComponentInParent<WBRoot>() != null).ToList())
        {
            Polygon2DCollider polygon = grassPatch.GetComponent<Polygon2DCollider>();
            SetPixelPolygonByWorld(polygon, Param_GrasColor, RemoveMapPixelsGras);
        }
        
        // Copying into the textures and calling Apply only affects the visible maps; queries keep
        // using the arrays.
        RemoveMapRemoveColliders.SetPixels(RemoveMapPixelsRemoveColliders);
        RemoveMapRemoveColliders.Apply();

        RemoveMapRoads.SetPixels(RemoveMapPixelsRoads);
        RemoveMapRoads.Apply();

        RemoveMapGras.SetPixels(RemoveMapPixelsGras);
        RemoveMapGras.Apply();
    }
}
