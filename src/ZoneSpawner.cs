/*
 * Builds the contents of one map zone under the GameObject that carries MapZone. CoSpawn is a
 * coroutine that reads the zone data and places asset instances, polygon assets, a terrain loader
 * and a splat ground, then runs the road and collider coroutines one after the other. Stored
 * positions are fractions of the zone's bounding box; they are scaled to its width and height and
 * shifted by half its size so the zone is centered on its object. The optional stop callback is
 * checked between assets, and stopping leaves everything already created in place. The config's
 * Ignore flags switch off the matching Spawn fields on the component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ProceduralToolkit;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Vec2 = TalGameCommon.Data.Core.Vec2;
using Color = UnityEngine.Color;
using static UKImageVectorization;

[RequireComponent(typeof (MapZone))]
public class ZoneSpawner : MonoBehaviour
{
    [Serializable]
    public class Config
    {
        public GameObject ZoneGroundPrefab;
        public Vector3 TerrainOffset;
        public int ZoneGroundSegments;
        public Material ZoneSplatMaterial;
        public int ZoneSplatMaterialRenderQueue;
        public Material ZonePathMaterial;
        public List<Texture2D> SplattedTextures;
        public int ColliderGridSize;
        public float CollisionLowHeight;
        public float CollisionHighHeight;
        public Mesh RuntimeGroundMesh;
        public SingleUnityLayer LayerGround;
        public SingleUnityLayer LayerColliders;

        /// <summary>
        /// CoSpawn copies these into the Spawn toggles but never sets a toggle back to true, so
        /// clearing an Ignore flag later has no effect until the Spawn field is reset.
        /// </summary>
        public bool IgnoreCollisions;
        public bool IgnoreStaticAssets;
        public bool IgnoreRoads;
    }

    /// <summary>
    /// Filled lazily by CoSpawn; RootChildToLeftBottomRoot and both helper coroutines read it, so
    /// they rely on CoSpawn running first.
    /// </summary>
    private MapZone mapZone;
    public Config ZoneSpawnerConfig;
    public bool SpawnMany = true;
    public bool SpawnColliders = true;
    public bool SpawnPolyAssets = true;
    public bool SpawnRoads = true;

    /// <summary>
    /// funIsStopProgress may be null; when it returns true the coroutine ends at that checkpoint
    /// without rolling back.
    /// </summary>
    public IEnumerator CoSpawn(Func<bool> funIsStopProgress)
    {
        if (mapZone == null)
        {
            mapZone = GetComponent<MapZone>();
        }
        
        if( ZoneSpawnerConfig.IgnoreCollisions == true )
            SpawnColliders = false;
        
        if( ZoneSpawnerConfig.IgnoreStaticAssets == true )
            SpawnMany = false;
        
        if( ZoneSpawnerConfig.IgnoreRoads == true )
            SpawnRoads = false;
        
        var zoneObj = gameObject;
        var zone = mapZone.Zone;

        var globalStatics = zoneObj.CreateChild("Statics").AddComponent<DrawManyMeshes>();

        var scale = InGameUnits.InGameToUnity(zone.AABB.Size, 0.1f);

        SpawnTriggers(zoneObj, zone);

        if (ZoneSpawnerConfig.ZoneGroundPrefab != null)
        {
            var groundgo = Instantiate(ZoneSpawnerConfig.ZoneGroundPrefab);
            groundgo.transform.parent = zoneObj.transform;
            groundgo.transform.localPosition = Vector3.zero;
            groundgo.transform.localScale = scale;
            groundgo.SetLayerRecursively( ZoneSpawnerConfig.LayerGround.LayerIndex );
        }

        // For a 200 by 100 zone this is (-100, 0, -50), so a relative position of (0.5, 0.5) lands
        // on the zone object's origin.
        var offset = new Vector3(-zone.AABB.Width/2f, 0, -zone.AABB.Height/2f);

        var collidergo = gameObject.GetOrCreateChild("colliders");

        float antiZFighting = ClientConfig.Instance.AddAntiZFightingRandom;
        
        
        
        if (SpawnMany && zone.AssetInstances != null)
        {
            foreach (var ai in zone.AssetInstances)
            {
                if( funIsStopProgress != null && funIsStopProgress.Invoke() )
                    yield break;
                
                var go = InGamePrefabDb.Instance.FindPrefabByNameCached(ai.Asset, "Cube");

                // Prefabs with this component anywhere in their children become separate
                // instantiated objects; all others are batched into globalStatics.
                bool hasComplete = go.GetComponentInChildren<WBSpawnAsCompleteInstance>() != null;

                foreach (var at in ai.Transformations)
                {
                    var pos = at.RelativePositionWithHeight;
                    // X and Y are fractions mapped to Unity x and z, and Z is used directly as
                    // height. For example, (0.25, 0.5, 3) in a 200 by 100 zone gives (50, 3, 50).
                    Vector3 relative = new Vector3(pos.X*zone.AABB.Width, pos.Z, pos.Y*zone.AABB.Height);
                    // The collider receives the position before the half-size shift, because
                    // RootChildToLeftBottomRoot applies its own shift from Zone.Width and
                    // Zone.Height. It also never gets the random height jitter added below.
                    if (ai.CollisionInformation != null && at.HasCollision && SpawnColliders)
                    {
                        SpawnCollider(ai.CollisionInformation, collidergo, relative);
                    }
                    relative += new Vector3(offset.x, 0, offset.z);

                    // Each transformation gets its own random lift between 0 and antiZFighting.
                    if (antiZFighting > 0)
                        relative += new Vector3(0, UnityEngine.Random.value*antiZFighting, 0);

                    if (hasComplete)
                    {
                        // The world position ignores the zone object's rotation and scale.
                        // SetParent(true) keeps that world pose, and the scale is set after
                        // parenting, so it is relative to the zone.
                        var newthing = Instantiate(go, zoneObj.transform.position + relative,
                                                   Quaternion.Euler(at.Rotation.ToVector3()));

                        newthing.transform.SetParent(zoneObj.transform, true);

                        newthing.transform.localScale = at.Scale.ToVector3();
                    }
                    else
                    {
                        globalStatics.AddPrefab(go, relative,
                            at.Rotation.ToVector3(),
                            at.Scale.ToVector3());
                    }
                }
            }
        }

        // Runs only once, after every instance has been added; if the loop stops early through
        // yield break, the batch is never baked.
        globalStatics.Bake();

        if (SpawnPolyAssets && zone.PolygonAssets != null)
        {
            foreach (var pa in zone.PolygonAssets)
            {
                if( funIsStopProgress != null && funIsStopProgress.Invoke() )
                    yield break;
                
                var go = InGamePrefabDb.Instance.FindPrefabByNameCached(pa.Asset, "Cube");
                
                var pos = pa.RelativePositionWithHeight;
                Vector3 relative = new Vector3(pos.X*zone.AABB.Width, pos.Z, pos.Y*zone.AABB.Height);
                relative += new Vector3(offset.x, 0, offset.z);
                // Unlike asset instances, these are parented first and then placed in local space,
                // so the zone's rotation and scale apply to them.
                var newthing = Instantiate(go);
                newthing.transform.SetParent(zoneObj.transform);
                newthing.transform.localPosition = relative;
                newthing.transform.localRotation = Quaternion.Euler(pa.Rotation.ToVector3());
                newthing.transform.localScale = pa.Scale.ToVector3();
                var apg = newthing.GetComponent<Polygon2DCollider>();
                if (apg != null)
                {
                    // Hull points are copied as raw X and Y values with no scaling by the zone
                    // size.
                    apg.HullInLocalSpace = pa.PolygonHull.Select((it => new Vector2(it.X, it.Y))).ToList();
                }
            }
        }

        if( funIsStopProgress != null && funIsStopProgress.Invoke() )
            yield break;
        
        if (!String.IsNullOrEmpty(zone.TerrainAsset))
        {
            var terrainLoader = Instantiate(MapSpawner.Instance.PrefabTerrainLoader ) as TerrainLoader;
            var terrainLoaderComponent = terrainLoader.GetComponent<TerrainLoader>();
            terrainLoaderComponent.AssetName = zone.TerrainAsset;
            // Registers the loader on MapZone; the loader is then placed at the zone's local
            // origin and moved by TerrainOffset.
            zoneObj.GetComponent<MapZone>().TerrainLoader = terrainLoaderComponent;
            terrainLoader.transform.SetParent(zoneObj.transform);
            terrainLoader.transform.ResetTransformLocal();
            terrainLoader.transform.Translate(ZoneSpawnerConfig.TerrainOffset);
        }


        if (zone.ZoneSplat != null)
        {
            float graphHeight = 0.0f;
            // The ground child is placed at the zone's lower-left corner, so the splat mesh
            // extends from that corner.
            var groundgo = zoneObj.CreateChild("ground");
            RootChildToLeftBottomRoot(groundgo, new Vector3(0, graphHeight, 0));
            MapSpawner.CreateSplatTerrain(zone, "zone_" + zone.AABB, groundgo, ZoneSpawnerConfig.ZoneSplatMaterial, ZoneSpawnerConfig.RuntimeGroundMesh, ZoneSpawnerConfig.SplattedTextures);
            groundgo.SetLayerRecursively( ZoneSpawnerConfig.LayerGround.LayerIndex );
            // This changes the shared material asset, so every renderer using that material gets
            // the new render queue.
            ZoneSpawnerConfig.ZoneSplatMaterial.renderQueue = ZoneSpawnerConfig.ZoneSplatMaterialRenderQueue;
        }

        // Roads finish before colliders start, and CoSpawn finishes only after both are done.
        if( SpawnRoads == true )
            yield return StartCoroutine(CoSpawnRoads());

        if (SpawnColliders == true)
            yield return StartCoroutine(CoSpawnColliders());

        yield return null;
    }

    /// <summary>
    /// Sets the local position to the zone's lower-left corner plus offset. For example, a 200 by
    /// 100 zone with offset (50, 3, 50) gives (-50, 3, 0).
    /// </summary>
    private void RootChildToLeftBottomRoot(GameObject go, Vector3 offset)
    {
        go.transform.localPosition = new Vector3(-mapZone.Zone.Width/2f, 0, -mapZone.Zone.Height/2f) + offset;
    }

    /// <summary>
    /// A hull of three or more points becomes a mesh collider. One or two points create an empty
    /// object and a warning. No hull gives a capsule. Exceptions are logged and not rethrown, so
    /// one bad entry does not stop a spawn loop.
    /// </summary>
    void SpawnCollider(CollisionInformation info, GameObject colliderObj, Vector3 offset)
    {
        try
        {
            if (info.CollisionHull != null && info.CollisionHull.Length > 0)
            {
                var polyObj = colliderObj.CreateChild("polycollider");
                polyObj.SetLayerRecursively( ZoneSpawnerConfig.LayerColliders.LayerIndex );
                polyObj.isStatic = true;
                RootChildToLeftBottomRoot(polyObj, offset);

                if (info.CollisionHull.Length >= 3)
                {
                    var polyGo = polyObj.AddComponent<Polygon2DCollider>();

                    polyGo.Height = info.IsLow ? ZoneSpawnerConfig.CollisionLowHeight : ZoneSpawnerConfig.CollisionHighHeight;
                    polyGo.HullInLocalSpace = info.CollisionHull.Select(p => p.ToVector2()).ToList();

                    var collMesh = polyGo.CreateMesh();

                    var mc = polyObj.AddComponent<MeshCollider>();
                    // The convex flag comes from the polygon's own test, and the extruded mesh is
                    // shared as the collision mesh.
                    mc.convex = polyGo.IsConvex();
                    mc.sharedMesh = collMesh;
                }
                else
                {
                    Debug.LogWarning("invalid polygon for polygon collider", polyObj);
                }
            }
            else
            {
                var spObj = colliderObj.CreateChild("spherecollider");
                spObj.SetLayerRecursively( ZoneSpawnerConfig.LayerColliders.LayerIndex );
                spObj.isStatic = true;
                RootChildToLeftBottomRoot(spObj, offset);
                var spg = spObj.AddComponent<CapsuleCollider>();
                // The capsule's height is twice the configured height. With its default center at
                // the object's origin, it reaches that height above and below the ground.
                spg.height = 2*(info.IsLow ? ZoneSpawnerConfig.CollisionLowHeight : ZoneSpawnerConfig.CollisionHighHeight);
                spg.radius = info.CollisionRadius;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Walks every road of the whole map and clips each road mesh to this zone's bounds.
    /// </summary>
    private IEnumerator CoSpawnRoads()
    {
        if (mapZone.Map.Roads != null)
        {
            var width = mapZone.Zone.Width;
            var roadsObj = gameObject.GetOrCreateChild("roads");
            int counter = 0;
            foreach (var road in mapZone.Map.Roads)
            {
                // Counts every road, including those without nodes, but the yield only happens for
                // a road that has nodes, so frames are released roughly every ten roads.
                counter++;
                if (road.Nodes != null)
                {
                    var roadObj = roadsObj.CreateChild("road_" + road.Name);
                    roadObj.transform.ResetTransformLocal();
                    roadObj.transform.localPosition = new Vector3(0, 0.01f, 0);
                    
                    // This builds a cube whose side is the zone width on all three axes, centered
                    // at the roads object. A width of 200 puts the corners 100 units from the
                    // center on every axis.
                    Vector3 boundsMin = roadsObj.transform.position - Vector3.one*width/2;
                    Vector3 boundsMax = roadsObj.transform.position + Vector3.one*width/2;
                    // These debug markers stay visible for 10 seconds.
                    DebugE.DrawWireSphere(boundsMin, Quaternion.identity, 1, Color.red, 10f);
                    DebugE.DrawWireSphere(boundsMax, Quaternion.identity, 1, Color.green, 10f);
                    var bounds = new Bounds((boundsMin + boundsMax)*0.5f, (boundsMax - boundsMin));

                    var nodes = road.Nodes.Select((it, index) => new UKImageVectorization.Node
                    {
                        Id = index,
                        Position = InGameUnits.InGameToUnity(it.Position, 0f),
                        OldPosition2D = new Vector2(it.Position.X, it.Position.Y),
                        Connected = new List<UKImageVectorization.Node>()
                    }).ToList();

                    // Connections refer to other nodes by index, so they can only be linked once
                    // every node exists; an out-of-range index throws here.
                    for (var i = 0; i < nodes.Count; ++i)
                    {
                        var node = nodes[i];
                        node.Connected = road.Nodes[i].ConnectedViaIndex.Select((it=>nodes[it])).ToList();
                    }                    
                    
                    
                    // The mesh is generated with an up vector, road width and border width, then
                    // trimmed to the zone bounds.
                    var mesh = PathMeshGenerator.BuildMeshPath(new Vector3(0,1,0), road.WidthPath, road.BorderPath, nodes)
                                                .CutEverythingButAABB(bounds);

                    // Shifts the clipped mesh by the negative world position of the roads object,
                    // the same point the bounds were centered on.
                    mesh.Move(-roadsObj.transform.position);
                    DebugE.DrawWireCube(bounds.center, Quaternion.identity, bounds.size, Color.magenta, 10f);

                    roadObj.AddComponent<MeshRenderer>().sharedMaterial = ZoneSpawnerConfig.ZonePathMaterial;
                    var roadLineMesh = mesh.ToMesh();
                    roadLineMesh.RecalculateNormals();
                    roadLineMesh.RecalculateBounds();
                    roadObj.AddComponent<MeshFilter>().sharedMesh = roadLineMesh;

                    if (counter % 10 == 0)
                        yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Zone-level collision entries get a zero offset, so only the corner shift applies. The
    /// coroutine yields once, after all of them are created.
    /// </summary>
    IEnumerator CoSpawnColliders()
    {
        if ((mapZone.Zone.CollisionInformations != null) && (mapZone.Zone.CollisionInformations.Count > 0))
        {
            var colliderObj = gameObject.GetOrCreateChild("colliders");

            foreach (var info in mapZone.Zone.CollisionInformations)
            {
                SpawnCollider(info, colliderObj, Vector3.zero);
            }
            
            yield return null;
        }
    }

    private void SpawnTriggers(GameObject zoneObj, Zone zone)
    {
    }

    /// <summary>
    /// Edges are treated as undirected, so each edge links both endpoints to each other. Duplicate
    /// edges add duplicate links, and a bad vertex index throws.
    /// </summary>
    public static List<Node> ConvertGraphToPathNodes(MapGraph graph)
    {
        var nodes = new List<Node>();
        nodes = graph.Vertices.Select((vertex, index)
            => new Node
                {
                    Id = index,
                    Position = InGameUnits.InGameToUnity(vertex.Point, 0),
                    Connected = new List<Node>()
                }).ToList();
        foreach (var edge in graph.Edges)
        {
            var node1 = nodes[edge.SrcVertexIdx];
            var node2 = nodes[edge.DstVertexIdx];
            node1.Connected.Add(node2);
            node2.Connected.Add(node1);
        }
        return nodes;
    }
}
