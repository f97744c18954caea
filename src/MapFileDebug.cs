/*
 * Rebuilds a Map as editable scene objects under Root, the form MapGenerator.Export reads back.
 * Load clears Root, then adds the audio trigger map, the minimap and the map-wide paths, graphs,
 * areas and roads, each item in its own try block so a bad one is logged and the rest still load.
 * Each zone then becomes a child placed at its AABB minimum with a WBZone, prefab groups, initial
 * entities, triggers, splat terrain and collision information. One plane mesh is built per Load
 * and shared by every zone's terrain. OnDrawGizmos outlines PrefabBounds while the bounds filter
 * is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralToolkit;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MapFileDebug : MonoBehaviour
{
    public InGamePrefabDb InGamePrefabDb;
    public AssetTerrainDb AssetTerrainDb;
    public AssetBiomeDb AssetBiomeDb;
    public Material ZoneSplatMaterial;
    /// <summary>
    /// Segments per side of the ground plane mesh; together with ZoneSizeWorld it shapes the mesh
    /// built at the start of Load.
    /// </summary>
    public int ZoneGroundSegments;
    public float ZoneSizeWorld;
    public List<Texture2D> SplattedTextures;
    public GameObject Root;

    public string OpenDirectory = @"C:\photon-server\deploy\TalGame\crossroads\data\maps";
    public bool IgnorePrefabGroups;

    /// <summary>
    /// When set, prefab groups load only for zones whose WBZone.Area centre lies inside
    /// PrefabBounds.
    /// </summary>
    public bool OnlyLoadPrefabsInBounds;
    public Bounds PrefabBounds;
    public bool ShowStatistics;

    /// <summary>
    /// Assigned before any objects are built, so it holds the map even if building throws later in
    /// Load.
    /// </summary>
    public Map LastLoadedMap;
    
    public void Load(Map map)
    {
        var mesh = MeshDraft.Plane(ZoneSizeWorld, ZoneSizeWorld, ZoneGroundSegments, ZoneGroundSegments).ToMesh();

        if(Root == null){
            Root = new GameObject("Root");
        }
        // Marks the root DontSave so Unity does not write it into the scene file.
        Root.hideFlags = HideFlags.DontSave;
        LastLoadedMap = map;
        Debug.LogFormat("Version: {0}", map.Version);
        Debug.LogFormat("ExportInfo: {0}", map.ExportInfo);
        // DestroyImmediate detaches the child at once, so childCount falls on each pass; with a
        // deferred Destroy the count would stay the same and this loop would not end.
        while (Root.transform.childCount > 0)
            UnityEngine.Object.DestroyImmediate(Root.transform.GetChild(0).gameObject);

        //audio-triggers
        {
            // The object is named after the map's audio trigger asset; MapGenerator.Export reads
            // that name back into AssetAudioTriggerMap.
            var audioTriggerMapGo = Root.CreateChild(map.AssetAudioTriggerMap);
            var wbAudioTriggerMap = audioTriggerMapGo.AddComponent<WBAudioTriggerMap>();
        }

        var go = Root.CreateChild($"minimap");
        var wbMinimap = go.AddComponent<WBMinimap>();
        wbMinimap.Sprite = map.MinimapSprite;
        
        //
        if (map.Paths != null && map.Paths.Count > 0)
        {
            var rootPath = Root.CreateChild("paths");
            foreach (var path in map.Paths)
            {
                try
                {
                    var go2 = rootPath.CreateChild(path.Name);
                    var wb2 = go2.AddComponent<WBPath>();
                    wb2.Name = path.Name;
                    wb2.Type = path.Type;
                    var tool = go2.GetComponent<PathTool>();
                    // Points are stored relative to the path object's x/z position: a point at
                    // (10, 5) with the object at (2, 0, 3) becomes (8, 2).
                    Vector2 pos = new Vector2(go2.transform.position.x, go2.transform.position.z);
                    tool.Points = path.Points.Select(it => it.ToVector2() - pos).ToList();
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("error loading path {0}", path.Name);
                    Debug.LogException(e);
                }
            }
        }
        //
        if (map.Graphs != null && map.Graphs.Count > 0)
        {
            var rootGraphs = Root.CreateChild("graphs");
            foreach (var graph in map.Graphs)
            {
                try
                {
                    var go2 = rootGraphs.CreateChild(graph.Name);
                    var wb2 = go2.AddComponent<WBGraph>();
                    wb2.Name = graph.Name;
                    var graphTool = go2.GetComponent<GraphTool>();
                    graphTool.Import(graph);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("error loading graph {0}", graph.Name);
                    Debug.LogException(e);
                }
            }
        }
        //
        if (map.Areas != null && map.Areas.Count > 0)
        {
            var rootAreas = Root.CreateChild("areas");
            foreach (var area in map.Areas)
            {
                try
                {
                    var go2 = rootAreas.CreateChild(area.Name);
                    var wb2 = go2.AddComponent<WBArea>();
                    wb2.Name = area.Name;
                    wb2.Type = area.Type;
                    var tool = go2.GetComponent<Polygon2DCollider>();
                    Vector2 pos = new Vector2(go2.transform.position.x, go2.transform.position.z);
                    // Same offset as for paths, giving the hull in the area object's local x/z
                    // plane.
                    tool.HullInLocalSpace = area.Points.Select(it => it.ToVector2() - pos).ToList();
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("error loading area {0}", area.Name);
                    Debug.LogException(e);
                }
            }
        }
        //

        if (map.Roads != null && map.Roads.Count > 0)
        {
            var rootRoad = Root.CreateChild("roads");
            foreach (var road in map.Roads)
            {
                try
                {
                    var go2 = rootRoad.CreateChild(road.Name);
                    var wb2 = go2.AddComponent<WBRoads>();
                    wb2.Name = road.Name;
                    GraphTool graph = go2.GetComponent<GraphTool>();

                    // Each node takes its list index as Id and lies flat at height 0, with map X/Y
                    // becoming world x/z.
                    List<UKImageVectorization.Node> nodes = road.Nodes.Select((it, index) => new UKImageVectorization.Node()
                    {
                        Id = index,
                        Position = new Vector3(it.Position.X, 0, it.Position.Y),
                        OldPosition2D = new Vector2(it.Position.X, it.Position.Y),
                        Connected = new List<UKImageVectorization.Node>()
                    }).ToList();
                    // Links are filled in a second pass because an index may point to a node
                    // created later in the list; an index outside road.Nodes throws, and the catch
                    // then skips the whole road.
                    for (var i = 0; i < nodes.Count; i++)
                    {
                        nodes[i].Connected.AddRange(road.Nodes[i].ConnectedViaIndex.Select(idx => nodes[idx]));
                    }

                    graph.Import(GraphFromMapGeneratedNodes.ConvertNodesToMapGraph(nodes, road.Name));
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("error loading road {0}", road.Name);
                    Debug.LogException(e);
                }
            }
        }

        var rootZone = Root.CreateChild("zones");
        foreach (var zone in map.Zones)
        {
            // The name rounds the AABB minimum to whole units, so (150.4, 99.6) gives
            // zone_150_100; the same name is passed to the splat terrain.
            var name = $"zone_{zone.AABB.Min.X:0.}_{zone.AABB.Min.Y:0.}";
            var go2 = rootZone.CreateChild(name);
            go2.transform.position = zone.AABB.Min.InGameToUnity();

            var wb = go2.AddComponent<WBZone>();
            wb.Biome = zone.Biome;
            // A zone without ground data gets a ground size of 0.
            wb.GroundWidthHeight = zone.Ground  == null ? 0 : zone.Ground.Width;
            wb.Size = zone.AABB.Size.InGameToUnity();
            wb.AssetTerrainDb = AssetTerrainDb;
            wb.OpportunitySolved = zone.OpportunitySolved;

            if (zone.AssetInstances != null && zone.AssetInstances.Count > 0)
            {
                var zoneGoPrefabs = go2.CreateChild("prefabs");
                // When the zone centre is outside PrefabBounds, the prefab groups of this zone
                // are skipped and only the empty prefabs object is kept; the rest of the zone
                // still loads.
                var prefabsInBounds = true;
                if (OnlyLoadPrefabsInBounds)
                {
                    // Reads wb.Area only after the zone's position and Size have been assigned
                    // above.
                    if(!PrefabBounds.Contains(wb.Area.center))
                        prefabsInBounds = false;
                }

                if (!IgnorePrefabGroups && prefabsInBounds)
                {
                    foreach (var assetInstance in zone.AssetInstances)
                    {
                        try
                        {
                            var prefab = InGamePrefabDb.FindPrefabByName(assetInstance.Asset);
                            var goGroup = zoneGoPrefabs.CreateChild(assetInstance.Asset);

                            var group = goGroup.AddComponent<PrefabGroup>();
                            // Each asset gets its own group with one PrefabsInfo. Instance
                            // positions come from the zone-relative X/Y with Z as height, minus
                            // the group's own position, so they are stored relative to the group.
                            group.Prefabs = new List<PrefabGroup.PrefabsInfo>()
                            {
                                new PrefabGroup.PrefabsInfo()
                                {
                                    Prefab = prefab,
                                    Instances = assetInstance.Transformations.Select(it =>
                                        new PrefabGroup.Instance()
                                        {
                                            Position = zone.GetPositionFromRelative(new Vec2(it.RelativePositionWithHeight.X, it.RelativePositionWithHeight.Y)).InGameToUnity(it.RelativePositionWithHeight.Z) - goGroup.transform.position,
                                            Rotation = it.Rotation.ToVector3(),
                                            Scale = it.Scale.ToVector3()
                                        }).ToList()
                                }
                            };
                        }
                        catch (Exception e)
                        {
                            // Logged with the zone object as context; the zone's other asset
                            // instances still load.
                            Debug.LogException(e, go2);
                        }
                    }
                }
            }

            if (zone.InitialEntityPositions != null && zone.InitialEntityPositions.Count > 0)
            {
                var zoneGoEntities = go2.CreateChild("initialEntities");
                foreach (var ip in zone.InitialEntityPositions)
                {
                    var goChild = zoneGoEntities.CreateChild(ip.Template);
                    // The relative position is mapped through the zone to world space, and the
                    // entity object is placed there directly.
                    goChild.transform.position = zone.GetPositionFromRelative(ip.RelativePosition).InGameToUnity();

                    var wbc = goChild.AddComponent<WBEntity>();
                    wbc.Template = ip.Template;

                    // WBSpawnPhase is added only when a phase is given, and the script context
                    // only when values exist, so each entity carries just the components its data
                    // needs.
                    if (!string.IsNullOrEmpty(ip.SpawnPhase))
                    {
                        var phase = goChild.AddComponent<WBSpawnPhase>();
                        phase.Phase = ip.SpawnPhase;
                    }

                    if (ip.ScriptContextValues != null && ip.ScriptContextValues.Count > 0)
                    {
                        var wbs = goChild.AddComponent<WBEntityScriptContext>();
                        wbs.Values = ip.ScriptContextValues.Select(it =>  new WBEntityScriptContext.ContextValue()
                        {
                            Key = it.Key,
                            Type = WBEntityScriptContext.ConvertType(it.Type),
                            Value = it.Value
                        } ).ToList();
                    }
                }
            }
            if (zone.Triggers != null && zone.Triggers.Count > 0)
            {
                var zoneGoTriggers = go2.CreateChild("triggers");
                foreach (var ip in zone.Triggers)
                {
                    var goChild = zoneGoTriggers.CreateChild(ip.Name);
                    goChild.transform.position = zone.GetPositionFromRelative(ip.RelativePosition).InGameToUnity();

                    var wbc = goChild.AddComponent<Polygon2DCollider>();
                    // The hull points are copied as given, already local to the trigger's
                    // position, with no object position subtracted as for areas.
                    wbc.HullInLocalSpace = ip.ConvexHull.Select(it => it.ToVector2()).ToList();
                }
            }

            //
            MapSpawner.CreateSplatTerrain(zone, name, go2, ZoneSplatMaterial, mesh, SplattedTextures);

            //

            if (zone.CollisionInformations != null && zone.CollisionInformations.Count > 0)
            {
                var zoneGoCollisionInformation = go2.CreateChild("collision-informations");
                foreach (var ip in zone.CollisionInformations)
                {
                    var goChild = zoneGoCollisionInformation.CreateChild("collinfo");
                    // The collision object sits at the zone's origin so that its hull, given
                    // relative to the zone's minimum corner, lines up. Export subtracts that same
                    // corner when it writes collision back.
                    goChild.ResetTransformLocal();

                    var polygonPoints = ip.CollisionHull.Select(it => it.ToVector2()).ToList();
                    var collider = goChild.AddComponent<Polygon2DCollider>();
                    collider.HullInLocalSpace = polygonPoints;
                    var wbh = goChild.AddComponent<WBCollisionHeight>();
                    wbh.IsLow = ip.IsLow;
                    // Marks the object as an additional collider, which Export gathers into the
                    // zone's CollisionInformations rather than attaching it to an asset.
                    var wbc = goChild.AddComponent<WBAdditionalColliders>();
                }
            }

            //
        }
    }


    void OnDrawGizmos()
    {
        // The bounds are drawn as a magenta wire box only while the filter is active.
        if (OnlyLoadPrefabsInBounds)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireCube(PrefabBounds.center, PrefabBounds.size);
        }
    }
}
