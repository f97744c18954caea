using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralToolkit;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using UnityEngine;
using Random = UnityEngine.Random;
#if UNITY_EDITOR
using UnityEditor.SceneManagement;
#endif

public class MapGenerator : MonoBehaviour
{
    public GameObject Root;
    public float ZoneSizeWorld = 50;
    public int ZoneSizePixels = 32;
    public int ZonePixelBorder = 1;
    public int ZoneGroundSegments = 50;
    public int SplatSizeInPixels = 128;
    public float ColorEpsilon = 0.1f;

    public MapGeneratorConfig Config;
    public AssetTerrainDb AssetTerrainDb;
    public InGamePrefabDb InGamePrefabDb;
    public List<GameObject> Prefabs;
    public List<Texture2D> Textures;
    public List<string> AssetScenes;

    public int GroundSplatBlurRadius = 0;
    public int GroundSplatBlurIterations = 1;
    public bool IsSectorLimites;
    public Rect SectorLimits;
    public bool DontSaveGeneratedMapInScene;
    public int Seed;

    /// <summary>
    /// The zones of the last run, row by row.
    /// </summary>
    [NonSerialized]
    public List<WBZone> Zones = new List<WBZone>();

    /// <summary>
    /// Runs the generator. It removes what the last run made (the objects marked with
    /// MapGeneratorRemoveOnGenerate), seeds Random with Seed and lays out one WBZone under Root
    /// for each ZoneSizePixels square of the ground layout (the texture named
    /// Config.LayoutGround) within the sector limits, linked to its neighbours. Then it runs the
    /// active steps on this object and below it in hierarchy order: a step that IsEnabled gets
    /// Prepare, Process and ProcessZone for each zone. What the run adds under Root is marked for
    /// removal by the next run.
    /// </summary>
    public void Generate()
    {
        foreach (var old in FindObjectsOfType<MapGeneratorRemoveOnGenerate>())
        {
            if (old != null)
            {
                DestroyImmediate(old.gameObject);
            }
        }

        if (Root == null)
        {
            Root = new GameObject("Root");
        }
        // the steps only look at objects below a WBRoot
        Root.EnsureComponent<WBRoot>();
        var before = new HashSet<GameObject>(Root.EnumChilds());
        Random.InitState(Seed);

        var layout = Textures.FirstOrDefault(it => it != null && it.name == Config.LayoutGround);
        if (layout == null)
        {
            Debug.LogErrorFormat(this, "missing ground layout {0}", Config.LayoutGround);
            return;
        }
        int zonesX = layout.width / ZoneSizePixels;
        int zonesY = layout.height / ZoneSizePixels;
        CreateZones(zonesX, zonesY);

        foreach (var step in GetComponentsInChildren<MapGeneratorStepAbstract>())
        {
            step.Input_Generator = this;
            step.Input_ZonesX = zonesX;
            step.Input_ZonesY = zonesY;
            if (!step.IsEnabled())
            {
                Debug.LogWarningFormat("map generator step {0} skipped", step.name);
                continue;
            }

            var watch = System.Diagnostics.Stopwatch.StartNew();
            step.Prepare();
            step.Process();
            foreach (var zone in Zones)
            {
                step.ProcessZone(zone, zone.name, zone.ZoneX, zone.ZoneY);
            }
            step.Info_GenerationTime = (float)watch.Elapsed.TotalSeconds;
            Debug.LogFormat("map generator step {0}: {1:0.000} s", step.name, step.Info_GenerationTime);
        }

        foreach (var made in Root.EnumChilds().Where(it => !before.Contains(it)).ToList())
        {
            made.EnsureComponent<MapGeneratorRemoveOnGenerate>();
        }
    }

    private void CreateZones(int zonesX, int zonesY)
    {
        Zones = new List<WBZone>();
        var grid = new WBZone[zonesX, zonesY];
        var zonesRoot = Root.CreateChild("zones");
        for (int y = 0; y < zonesY; y++)
        {
            for (int x = 0; x < zonesX; x++)
            {
                if (IsSectorLimites && !SectorLimits.Contains(new Vector2(x, y)))
                {
                    continue;
                }
                var zone = zonesRoot.CreateChild(string.Format("zone_{0}_{1}", x, y)).AddComponent<WBZone>();
                zone.transform.position = new Vector3(x * ZoneSizeWorld, 0f, y * ZoneSizeWorld);
                zone.Size = new Vector3(ZoneSizeWorld, 0f, ZoneSizeWorld);
                zone.GroundWidthHeight = ZoneSizePixels;
                zone.AssetTerrainDb = AssetTerrainDb;
                zone.ZoneX = x;
                zone.ZoneY = y;
                grid[x, y] = zone;
                Zones.Add(zone);
            }
        }

        foreach (var zone in Zones)
        {
            int x = zone.ZoneX;
            int y = zone.ZoneY;
            zone.NextDoorLeft = x > 0 ? grid[x - 1, y] : null;
            zone.NextDoorRight = x < zonesX - 1 ? grid[x + 1, y] : null;
            zone.NextDoorBottom = y > 0 ? grid[x, y - 1] : null;
            zone.NextDoorTop = y < zonesY - 1 ? grid[x, y + 1] : null;
        }
    }

    /// <summary>
    /// The world below Root as a map, the reverse of what MapFileDebug builds from one: each WBZone
    /// with its biome, ground grid (WBZone.RasterZoneGround) and splat ground, and, in the zone that
    /// holds them (their parent zone, else the zone under them), entities (WBEntity), props
    /// (WBProp, PrefabGroup) with the collision of their Polygon2DCollider, polygon assets,
    /// triggers and additional colliders; map-wide the areas, paths, graphs and roads (WBRoads and
    /// those the Roads steps laid), the minimap and the audio trigger map.
    /// </summary>
    public Map Export()
    {
        var wbZones = Root.EnumComponentsDeep<WBZone>().ToList();
        var zones = new Dictionary<WBZone, Zone>();
        var map = new Map
        {
            Version = 1,
            ExportInfo = string.Format("MapGenerator seed {0}, {1} zones, {2:u}", Seed, wbZones.Count, DateTime.UtcNow),
            Zones = new List<Zone>(),
            Paths = new List<MapPath>(),
            Areas = new List<MapArea>(),
            Graphs = new List<MapGraph>(),
            Roads = new List<MapRoads>()
        };

        foreach (var wbZone in wbZones)
        {
            Vector3 min = wbZone.transform.position;
            var zone = new Zone
            {
                AABB = new Rect2(min.x, min.z, min.x + wbZone.Size.x, min.z + wbZone.Size.z),
                Biome = wbZone.Biome,
                OpportunitySolved = wbZone.OpportunitySolved,
                ZoneSplat = ExportSplat(wbZone),
                AssetInstances = new List<AssetInstance>(),
                PolygonAssets = new List<PolygonAsset>(),
                InitialEntityPositions = new List<InitialEntityPosition>(),
                Triggers = new List<Trigger>(),
                CollisionInformations = new List<CollisionInformation>()
            };
            bool hasGround = wbZone.transform.Find("ground") != null || wbZone.GetComponentInChildren<Terrain>() != null;
            if (wbZone.GroundWidthHeight > 0 && hasGround)
            {
                zone.Ground = wbZone.RasterZoneGround();
            }
            zones[wbZone] = zone;
            map.Zones.Add(zone);
            map.Bounds = map.Zones.Count == 1 ? zone.AABB : new Rect2(Math.Min(map.Bounds.Left, zone.AABB.Left), Math.Min(map.Bounds.Top, zone.AABB.Top), Math.Max(map.Bounds.Right, zone.AABB.Right), Math.Max(map.Bounds.Bottom, zone.AABB.Bottom));
        }

        Func<Component, WBZone> zoneOf = it => it.GetComponentInParent<WBZone>() ?? wbZones.FirstOrDefault(z => z.ContainsPosition(it.transform.position));

        foreach (var entity in Root.EnumComponentsDeep<WBEntity>())
        {
            var wbZone = zoneOf(entity);
            if (wbZone == null)
            {
                continue;
            }
            var phase = entity.GetComponent<WBSpawnPhase>();
            var context = entity.GetComponent<WBEntityScriptContext>();
            zones[wbZone].InitialEntityPositions.Add(new InitialEntityPosition
            {
                Template = entity.Template,
                RelativePosition = Relative(wbZone, entity.transform.position),
                SpawnPhase = phase != null ? phase.Phase : null,
                ScriptContextValues = context == null || context.Values == null ? null : context.Values.Select(it => new InitialEntityPosition.ScriptContextValue
                {
                    Key = it.Key,
                    Type = (InitialEntity.ValueType)(int)it.Type,
                    Value = it.Value
                }).ToList()
            });
        }

        foreach (var prop in Root.EnumComponentsDeep<WBProp>())
        {
            var unique = prop.GetComponent<WBPropUnique>();
            string asset = unique != null && !string.IsNullOrEmpty(unique.OverrideAssetName) ? unique.OverrideAssetName : prop.name;
            AddAssetInstance(zones, zoneOf(prop), asset, prop.gameObject, prop.transform.position, prop.transform.eulerAngles, prop.transform.lossyScale);
        }
        foreach (var group in Root.EnumComponentsDeep<PrefabGroup>().Where(it => it.Prefabs != null))
        {
            foreach (var info in group.Prefabs.Where(it => it.Prefab != null && it.Instances != null))
            {
                foreach (var instance in info.Instances)
                {
                    var world = instance.TransformIntoWorldSpace(group.transform);
                    var wbZone = wbZones.FirstOrDefault(z => z.ContainsPosition(world.Position));
                    AddAssetInstance(zones, wbZone, info.Prefab.name, info.Prefab, world.Position, world.Rotation, world.Scale);
                }
            }
        }

        foreach (var polygonAsset in Root.EnumComponentsDeep<WBPolygonAsset>())
        {
            var wbZone = zoneOf(polygonAsset);
            var polygon = polygonAsset.GetComponent<Polygon2DCollider>();
            if (wbZone == null || polygon.HullInLocalSpace == null)
            {
                continue;
            }
            Vector3 position = polygonAsset.transform.position;
            Vec2 relative = Relative(wbZone, position);
            zones[wbZone].PolygonAssets.Add(new PolygonAsset
            {
                Asset = polygonAsset.Asset,
                RelativePositionWithHeight = new Vec3(relative.X, relative.Y, position.y),
                Rotation = ToVec3(polygonAsset.transform.eulerAngles),
                Scale = ToVec3(polygonAsset.transform.lossyScale),
                PolygonHull = polygon.HullInLocalSpace.Select(it => new Vec2(it.x, it.y)).ToList()
            });
        }

        foreach (var trigger in Root.EnumComponentsDeep<WBTrigger>())
        {
            var wbZone = zoneOf(trigger);
            var polygon = trigger.GetComponent<Polygon2DCollider>();
            if (wbZone == null || polygon == null || polygon.HullInLocalSpace == null)
            {
                continue;
            }
            zones[wbZone].Triggers.Add(new Trigger
            {
                Name = trigger.Name,
                RelativePosition = Relative(wbZone, trigger.transform.position),
                ConvexHull = polygon.HullInLocalSpace.Select(it => new Vec2(it.x, it.y)).ToList()
            });
        }

        foreach (var collider in Root.EnumComponentsDeep<WBAdditionalColliders>().Where(it => !it.IgnoreOnExport))
        {
            var wbZone = zoneOf(collider);
            var polygon = collider.GetComponent<Polygon2DCollider>();
            if (wbZone == null || polygon == null || polygon.HullInLocalSpace == null)
            {
                continue;
            }
            // the hull relative to the zone's minimum corner
            Vector3 min = wbZone.transform.position;
            zones[wbZone].CollisionInformations.Add(new CollisionInformation
            {
                CollisionHull = polygon.GetHullInWorldSpace().Select(it => new Vec2(it.x - min.x, it.z - min.z)).ToArray(),
                IsLow = IsLow(collider.gameObject)
            });
        }

        foreach (var area in Root.EnumComponentsDeep<WBArea>())
        {
            map.Areas.Add(new MapArea
            {
                Name = string.IsNullOrEmpty(area.Name) ? area.name : area.Name,
                Type = area.Type,
                Points = area.GetComponent<Polygon2DCollider>().GetHullInWorldSpace().Select(it => new Vec2(it.x, it.z)).ToList()
            });
        }
        foreach (var path in Root.EnumComponentsDeep<WBPath>())
        {
            var tool = path.GetComponent<PathTool>();
            map.Paths.Add(new MapPath
            {
                Name = string.IsNullOrEmpty(path.Name) ? path.name : path.Name,
                Type = path.Type,
                Points = tool.Points.Select(it => tool.transform.TransformPoint(it.SwizzleX0Y())).Select(it => new Vec2(it.x, it.z)).ToList()
            });
        }
        foreach (var graph in Root.EnumComponentsDeep<WBGraph>())
        {
            var exported = graph.GetComponent<GraphTool>().Export();
            exported.Name = string.IsNullOrEmpty(graph.Name) ? graph.name : graph.Name;
            map.Graphs.Add(exported);
        }
        foreach (var roads in Root.EnumComponentsDeep<WBRoads>())
        {
            map.Roads.Add(roads.Export(ZoneSizeWorld, Vector3.zero));
        }
        // the roads a Roads step laid in the zones: for each configured path, the road graph of
        // the step's layer as the step vectorizes it
        var texPaths = Textures.FirstOrDefault(it => it != null && it.name == Config.LayoutPaths);
        foreach (var step in GetComponentsInChildren<MapGeneratorStepRoads>().Where(it => it.Input_Layer != null && texPaths != null && Config.Paths != null))
        {
            float factor = step.Input_ZonesX * ZoneSizeWorld / step.Input_Layer.width;
            foreach (var path in Config.Paths)
            {
                var lines = UKImageVectorization.BuildPaths(step.Input_Layer, path.RasterConfig.Config, null, (x, y, c) => c.a > 0.5f);
                var nodes = UKImageVectorization.CreateNodes(lines.a, lines.b, Vector3.right * factor, Vector3.forward * factor);
                map.Roads.Add(new MapRoads
                {
                    Name = path.Name,
                    WidthPath = path.WidthPath,
                    BorderPath = path.BorderPath,
                    Nodes = nodes.Select(it => new MapRoads.Node { Position = it.Position.UnityToInGame(), ConnectedViaIndex = it.Connected.Select(n => n.Id).ToList() }).ToList()
                });
            }
        }
        var minimap = Root.EnumComponentsDeep<WBMinimap>().FirstOrDefault();
        map.MinimapSprite = minimap != null ? minimap.Sprite : null;
        var audioTriggers = Root.EnumComponentsDeep<WBAudioTriggerMap>().FirstOrDefault();
        map.AssetAudioTriggerMap = audioTriggers != null ? audioTriggers.name : null;
        return map;
    }

    /// <summary>
    /// Adds one placed copy of asset to the zone, its collision taken from a Polygon2DCollider on
    /// source (a prop or prefab) unless that is an additional collider of its own.
    /// </summary>
    private static void AddAssetInstance(Dictionary<WBZone, Zone> zones, WBZone wbZone, string asset, GameObject source, Vector3 position, Vector3 rotation, Vector3 scale)
    {
        if (wbZone == null)
        {
            return;
        }
        var zone = zones[wbZone];
        var polygon = source.GetComponent<Polygon2DCollider>();
        CollisionInformation collision = null;
        if (polygon != null && polygon.HullInLocalSpace != null && polygon.HullInLocalSpace.Count >= 3 && source.GetComponent<WBAdditionalColliders>() == null)
        {
            collision = new CollisionInformation
            {
                CollisionHull = polygon.HullInLocalSpace.Select(it => new Vec2(it.x, it.y)).ToArray(),
                IsLow = IsLow(source)
            };
        }

        var instance = zone.AssetInstances.FirstOrDefault(it => it.Asset == asset);
        if (instance == null)
        {
            instance = new AssetInstance { Asset = asset, Transformations = new List<AssetInstance.Transformation>(), CollisionInformation = collision };
            zone.AssetInstances.Add(instance);
        }
        Vec2 relative = Relative(wbZone, position);
        instance.Transformations.Add(new AssetInstance.Transformation
        {
            RelativePositionWithHeight = new Vec3(relative.X, relative.Y, position.y),
            Rotation = ToVec3(rotation),
            Scale = ToVec3(scale),
            HasCollision = instance.CollisionInformation != null
        });
    }

    private static bool IsLow(GameObject go)
    {
        var height = go.GetComponent<WBCollisionHeight>();
        return height != null && height.IsLow;
    }

    /// <summary>
    /// The position within the zone as a fraction of its size (0 to 1 on each axis).
    /// </summary>
    private static Vec2 Relative(WBZone zone, Vector3 position)
    {
        Vector3 offset = position - zone.transform.position;
        return new Vec2(offset.x / zone.Size.x, offset.z / zone.Size.z);
    }

    private static Vec3 ToVec3(Vector3 v)
    {
        return new Vec3(v.x, v.y, v.z);
    }

    private static Vec4 ToVec4(Vector4 v)
    {
        return new Vec4(v.x, v.y, v.z, v.w);
    }

    /// <summary>
    /// The splat ground MapGeneratorStepGround gave the zone (its "ground" child's material), or
    /// null when it has none.
    /// </summary>
    private static ZoneSplat ExportSplat(WBZone zone)
    {
        var ground = zone.transform.Find("ground");
        var renderer = ground != null ? ground.GetComponent<MeshRenderer>() : null;
        if (renderer == null || renderer.sharedMaterial == null)
        {
            return null;
        }
        var mat = renderer.sharedMaterial;
        var splat = new ZoneSplat
        {
            SplatPngs = new List<byte[]>(),
            SplatCount = (int)mat.GetFloat("_SplatCount"),
            TexNames = new List<string>(),
            TexDepths = new List<float>(),
            TexHeights = new List<float>(),
            Moves = new List<Vec4>(),
            MoveDisplacement = ToVec4(mat.GetVector("_MoveDisplacement")),
            HeightDepth = mat.GetFloat("_HeightDepth"),
            BlendDepth = mat.GetFloat("_BlendDepth"),
            GlobalScale = mat.GetFloat("_GlobalScale"),
            Border = mat.GetFloat("_Border"),
            Down = ToVec3(mat.GetVector("_Down"))
        };
        for (int i = 0; mat.GetTexture("_TexSplat" + i) is Texture2D; i++)
        {
            splat.SplatPngs.Add(((Texture2D)mat.GetTexture("_TexSplat" + i)).EncodeToPNG());
        }
        for (int i = 0; i < splat.SplatCount; i++)
        {
            var tex = mat.GetTexture("_Tex" + i);
            splat.TexNames.Add(tex != null ? tex.name : "");
            splat.TexDepths.Add(mat.GetFloat("_Depth" + i));
            splat.TexHeights.Add(mat.GetFloat("_Height" + i));
            splat.Moves.Add(ToVec4(mat.GetVector("_Move" + i)));
        }
        return splat;
    }
}
