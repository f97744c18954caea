/*
 * Builds the game world from a deserialized map inside one long coroutine that reports
 * sub-progress to the loader. CoSpawn creates a "Map" root object, one child object per selected
 * zone with MapZone and ZoneSpawner components, optional audio triggers and the static collision
 * grid on MapCurrent. It then hands every MapZone to the ZoneCulling component on the same object.
 * A caller-supplied stop callback is polled between stages, and a true result ends the coroutine
 * and leaves whatever was already built. CreateSplatTerrain and AssignMesh are static helpers that
 * build a zone's ground renderer from its splat data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using ProceduralToolkit;
using TalGameCommon.Game.Spatial;
using TalGameCommon.Data.Core;
using log4net;
using TalGame.Common;
using TalGameCommon.Data;
using TalGameCommon.Game.Data;
using TalGameCommon.Data.Map;

[RequireComponent(typeof(ZoneCulling))]
public class MapSpawner : UKUnitySingletonManuallyCreated<MapSpawner> {
    private static readonly ILog log = LogManager.GetLogger(typeof(MapSpawner));

    public TerrainLoader PrefabTerrainLoader;
    public AudioTriggerMapLoader AudioTriggerMapLoader;
    
    public ZoneSpawner.Config ZoneSpawnerConfig;

    public bool IsLimited;
    public Rect LimitedArea;
    
    public string TestMapFile = @"C:\photon-server\deploy\TalGame\crossroads\data\maps\stripe.map";
    public TalGameCommon.Data.Map.Map Map;

    struct CollisionInfo {
        public enum CollisionInfoType {
            SPHERE,
            CONVEX_HULL,
        }
        public CollisionInfoType Type;

        public float Height;

        public Vector3 Position;
        public float Radius;

        public TalGameCommon.Data.Core.Vec2[] HullInLocalSpace;
        public bool IsHullConvex;
        public string Source;

        public int BlockerId;

        public override string ToString() {
            return string.Format("[CollisionInfo Type={0} Position={1} Radius={2} Hull={3}]", Type, Position, Radius, HullInLocalSpace != null ? HullInLocalSpace.Length : 0);
        }
    }

    /// <summary>
    /// In dev builds, client config switches turn off collisions, static assets or roads in
    /// ZoneSpawnerConfig before any zone is spawned. A map already assigned in the inspector is not
    /// spawned here; some other caller has to run CoSpawnMap.
    /// </summary>
    void Start() {
        if (BuildInfo.IsDevOrElse()) {
            if (ClientConfig.Instance != null && ClientConfig.Instance.DoNotBakeCollisions) {
                Debug.LogWarning("disabling collision and mesh baking.");
                ZoneSpawnerConfig.IgnoreCollisions = true;
            }
            if (ClientConfig.Instance != null && ClientConfig.Instance.DoNotCreateStaticAssets) {
                Debug.LogWarning("disabling all static assets.");
                ZoneSpawnerConfig.IgnoreStaticAssets = true;
            }
            if (ClientConfig.Instance != null && ClientConfig.Instance.DoNotCreateRoads) {
                Debug.LogWarning("disabling all roads.");
                ZoneSpawnerConfig.IgnoreRoads = true;
            }
        }

        if (Map == null) {
            Debug.LogFormat("loading test map {0} from file", TestMapFile);
            // Reads the whole file synchronously, so a missing or unreadable TestMapFile throws
            // here and spawning never starts.
            Map = (Map)TalGameCommon.Data.Data.Deserialize<TalGameCommon.Data.Map.Map>(File.ReadAllBytes(TestMapFile));
            StartCoroutine(CoSpawnMap());
        }
    }

    /// <summary>
    /// The fog-of-war grid is refreshed only after every zone exists, and it is skipped entirely if
    /// the stop callback reports true once spawning returns.
    /// </summary>
    public IEnumerator CoSpawnMap(Func<bool> funIsStopProgress = null) {
        log.Info("spawn and update grid");

        yield return StartCoroutine(CoSpawn(Map, funIsStopProgress));

        if (funIsStopProgress != null && funIsStopProgress()) {
            yield break;
        }
        
        FOWSystem.instance.UpdateGrid();
    }

    class TerrainZone {
        /// <summary>
        /// Packs zone grid coordinates into one integer, e.g. zoneX 3 and zoneZ 2 give 3 + 1000 * 2
        /// = 2003.
        /// </summary>
        public static int CalcKey(int zoneX, int zoneZ) {
            return zoneX + 1000 * zoneZ;
        }
        public int Key { get { return CalcKey(ZoneX, ZoneZ); } }

        public TerrainLoader TerrainLoader;
        public int ZoneX;
        public int ZoneZ;

        public Terrain TerrainLeft;
        public Terrain TerrainTop;
        public Terrain TerrainRight;
        public Terrain TerrainBottom;
    }
    
    /// <summary>
    /// With IsLimited off every zone is built; otherwise only zones whose AABB centre lies inside
    /// LimitedArea are built. The Rect's x and y are compared against the zone centre's in-game X
    /// and Y.
    /// </summary>
    bool IsZoneGenerated(TalGameCommon.Data.Map.Zone zone) {
        return !IsLimited || LimitedArea.Contains(zone.AABB.Center.ToVector2());
    }
    
    /// <summary>
    /// Setting MapCurrent first lets code run during zone spawning read the map being built.
    /// </summary>
    public IEnumerator CoSpawn(TalGameCommon.Data.Map.Map map, Func<bool> funIsStopProgress) {
        UnityEngine.Profiling.Profiler.maxNumberOfSamplesPerFrame = 1000000;

        if (Loader.Instance != null) {
            Loader.Instance.ProgressSub = 0;
        }

        MapCurrent.Instance.Map = map;

        log.Info("spawn map");
        
        var goMap = new GameObject("Map");
        goMap.transform.parent = this.transform;
        goMap.transform.position = Vector3.zero;

        // create mesh

        Dictionary<int, TerrainZone> terrains = new Dictionary<int, TerrainZone>();

        // Takes the size from the first zone and uses it for all zones, so an empty zone list
        // fails here. Zones are treated as squares of equal width.
        float zoneSize = map.Zones[0].Width;
        // One plane mesh is built and shared by every zone through the config. With zoneSize 64
        // its bounds are a 64-unit cube centred at (32, 32, 32).
        var zoneMeshDraft = ProceduralToolkit.MeshDraft.Plane(zoneSize, zoneSize, ZoneSpawnerConfig.ZoneGroundSegments, ZoneSpawnerConfig.ZoneGroundSegments);
        ZoneSpawnerConfig.RuntimeGroundMesh = zoneMeshDraft.ToMesh();
        ZoneSpawnerConfig.RuntimeGroundMesh.bounds = new Bounds(Vector3.one * zoneSize / 2, Vector3.one * zoneSize);
        ZoneSpawnerConfig.RuntimeGroundMesh.RecalculateNormals();

        // create zones

        int currentZone = 0;
        
        foreach (var zone in map.Zones) {
            if (funIsStopProgress != null && funIsStopProgress()) {
                yield break;
            }
            
            if (IsZoneGenerated(zone)) {
                GameObject goZone = new GameObject("Zone");
                goZone.transform.parent = goMap.transform;
                // The zone object sits at the zone's AABB centre converted to Unity space at
                // height 0.
                goZone.transform.position = InGameUnits.InGameToUnity(zone.AABB.Center, 0);
                goZone.AddComponent<MapZone>().Zone = zone;
                goZone.GetComponent<MapZone>().Map = map;

                var spawner = goZone.AddComponent<ZoneSpawner>();
                spawner.ZoneSpawnerConfig = ZoneSpawnerConfig;

                // Waiting on each spawner builds zones one after another rather than all in one
                // frame.
                yield return StartCoroutine(spawner.CoSpawn(funIsStopProgress));
            }

            if (Loader.Instance != null) {
                // Progress is computed before the counter is incremented, so with 200 zones it
                // reads 0 after the first zone and 0.995 after the last. Zones skipped by
                // IsZoneGenerated still advance it.
                Loader.Instance.ProgressSub = UKMathHelper.MapIntoRange(currentZone, 0, map.Zones.Count, 0, 1);
            }
            currentZone++;

            // Every 100 zones counted, skipped ones included, unused assets are released and a
            // garbage collection is forced to limit memory growth during large loads.
            if ((currentZone % 100) == 0) {
                Resources.UnloadUnusedAssets();
                GC.Collect();
            }
        }
        
        if (Loader.Instance != null) {
            // Sub-progress restarts at 0.1 for the stages that follow the zone loop.
            Loader.Instance.ProgressSub = 0.1f;
        }
        
        // Each bare yield gives one frame to the loader so the progress display can redraw.
        yield return null;
        
        if (funIsStopProgress != null && funIsStopProgress()) {
            yield break;
        }
        
        if (Loader.Instance != null) {
            Loader.Instance.ProgressSub = 0.2f;
        }

        if (funIsStopProgress != null && funIsStopProgress()) {
            yield break;
        }
        
        yield return null;

        // build collisions
        {
            var time = Time.time;
            Debug.Log("build collisions");
            Debug.Log(string.Format("-> {0:0.} ms", (Time.time - time) * 1000));
        }
        
        if (Loader.Instance != null) {
            Loader.Instance.ProgressSub = 0.5f;
        }
        
        yield return null;

        if (funIsStopProgress != null && funIsStopProgress()) {
            yield break;
        }

        if (Loader.Instance != null) {
            Loader.Instance.ProgressSub = 0.6f;
        }
        
        yield return null;

        // load audio

        if (funIsStopProgress != null && funIsStopProgress()) {
            yield break;
        }
        
        // The audio trigger map is optional. An empty asset name skips it, and a prefab that fails
        // to load only logs a warning.
        if (!String.IsNullOrEmpty(map.AssetAudioTriggerMap)) {

            if (funIsStopProgress != null && funIsStopProgress()) {
                yield break;
            }
            
            var prefab = AudioTriggerMapLoader.LoadPrefab(map.AssetAudioTriggerMap);

            if (prefab != null) {
                var go = UnityEngine.Object.Instantiate(prefab);
                go.transform.SetParent(this.transform);
                // Parented to the spawner itself, not to the "Map" root, with its local transform
                // reset.
                go.ResetTransformLocal();        
            } else {
                if (log.IsWarnEnabled) {
                    log.WarnFormat("missing audio trigger map prefab {0}", map.AssetAudioTriggerMap);
                }
            } 
        }
        
        if (Loader.Instance != null) {
            Loader.Instance.ProgressSub = 0.7f;
        }

        // build static collision grid
        int gridCellsX = (int)(map.Bounds.Width * GlobalBalancing.Instance.Balancing.FarseerStaticCollisionCellsPerWorldUnit);
        // Cell counts are the map bounds times the balancing density, truncated. For example, a
        // width of 512 at 0.25 cells per unit gives 128 cells.
        int gridCellsY = (int) (map.Bounds.Height * GlobalBalancing.Instance.Balancing.FarseerStaticCollisionCellsPerWorldUnit);
        if (log.IsInfoEnabled) {
            log.InfoFormat("static collision grid cells {0} x {1} for area {2}", gridCellsX, gridCellsY, map.Bounds);
        }
        MapCurrent.Instance.GridCollision = new TalGameCommon.Game.Spatial.GridCollision(map.Bounds, gridCellsX, gridCellsY);

        int blockersAdded = 0;
        int blockerRejectedDueToSize = 0;
        // Static blockers from the map are rasterised into the grid that now lives on MapCurrent.
        ASFarseer.LoadStaticMapIntoGrid(MapCurrent.Instance.GridCollision, map, out blockersAdded, out blockerRejectedDueToSize);
        
        if (GlobalBalancing.Instance.Balancing.FarseerStaticCollisionGridSmooth) {
            MapCurrent.Instance.GridCollision.Smooth();
        }
        
        if (Loader.Instance != null) {
            Loader.Instance.ProgressSub = 0.8f;
        }

        yield return null;

        // dirt for terrain

        if (funIsStopProgress != null && funIsStopProgress()) {
            yield break;
        }

        foreach (var terrainInfo in terrains.Values) {
        }
        
        if (Loader.Instance != null) {
            Loader.Instance.ProgressSub = 0.9f;
        }
        
        yield return null;
        
        if (funIsStopProgress != null && funIsStopProgress()) {
            yield break;
        }

        // Runs only after all zones exist, so culling receives every MapZone found anywhere below
        // the map root. RequireComponent guarantees the ZoneCulling component is present.
        GetComponent<ZoneCulling>().Zones = goMap.EnumComponentsDeep<MapZone>().ToList();

        if (Loader.Instance != null) {
            Loader.Instance.ProgressSub = 1;
        }
    }

    void OnDrawGizmosSelected() {
        if (IsLimited) {
            Gizmos.color = Color.red;
            // Rect x and y map to world x and z, drawn as a box one unit tall.
            Vector3 center = new Vector3(LimitedArea.center.x, 0, LimitedArea.center.y);
            Vector3 size = new Vector3(LimitedArea.size.x, 1, LimitedArea.size.y);
            Gizmos.DrawWireCube(center, size);
        }
        
        if (Map == null) return;

        Gizmos.color = Color.magenta;
        foreach (var zone in Map.Zones) {
            if (IsZoneGenerated(zone)) {
                if (zone.Triggers != null) {
                    foreach (var trigger in zone.Triggers) {
                        // Trigger hulls are placed at their zone-relative position and converted
                        // to Unity space at height 0.
                        GizmoHelper.GizmosDrawConvexHull(InGameUnits.InGameToUnity(zone.GetPositionFromRelative(new Vec2(trigger.RelativePosition.X, trigger.RelativePosition.Y)), 0),
                            trigger.ConvexHull.ToArray());
                    }
                }

                foreach (var asset in zone.AssetInstances) {
                }
            }
        }
    }

    /// <summary>
    /// Returns null when the zone has no splat data; otherwise it returns the new "ground" child
    /// with its renderer and mesh set up.
    /// </summary>
    public static GameObject CreateSplatTerrain(TalGameCommon.Data.Map.Zone zone, string zoneName, GameObject goZone, Material zoneSplatMaterial, Mesh groundMesh, List<Texture2D> splattedTextures) {
        // create

        if (zone.ZoneSplat != null) {
            var goZoneTerrain = goZone.CreateChild("ground");
            var zoneRenderer = goZoneTerrain.AddComponent<MeshRenderer>();
            var zoneFilter = goZoneTerrain.AddComponent<MeshFilter>();

            // renderer

            var matZoneSplat = new Material(zoneSplatMaterial);
            matZoneSplat.name = zoneName;

            zoneRenderer.sharedMaterial = matZoneSplat;

            MapSpawner.AssignMesh(zoneFilter, groundMesh);

            // load splat textures

            for (int splatIdx = 0; splatIdx < zone.ZoneSplat.SplatPngs.Count; splatIdx++) {
                // The 2x2 size is only a starting point; LoadImage takes the size of the decoded
                // PNG. Textures are bound in order as _TexSplat0, _TexSplat1 and so on.
                var splatImage = new Texture2D(2, 2);
                splatImage.LoadImage(zone.ZoneSplat.SplatPngs[splatIdx]);

                matZoneSplat.SetTexture("_TexSplat" + splatIdx, splatImage);
            }

            for (int texIdx = 0; texIdx < zone.ZoneSplat.TexNames.Count; texIdx++) {
                var texName = zone.ZoneSplat.TexNames[texIdx];
                // Layers are matched by texture name; a name with no match binds a null texture to
                // that slot.
                var tex = splattedTextures.FirstOrDefault((it) => it != null && it.name == texName);

                matZoneSplat.SetTexture("_Tex" + texIdx, tex);

                // TexDepths, TexHeights and Moves are indexed in step with TexNames and need at
                // least as many entries.
                matZoneSplat.SetFloat("_Depth" + texIdx, zone.ZoneSplat.TexDepths[texIdx]);
                matZoneSplat.SetFloat("_Height" + texIdx, zone.ZoneSplat.TexHeights[texIdx]);

                var move = zone.ZoneSplat.Moves[texIdx];
                matZoneSplat.SetVector("_Move" + texIdx, new Vector4(move.X, move.Y, move.Z, move.W));
            }

            matZoneSplat.SetFloat("_SplatCount", zone.ZoneSplat.SplatCount);

            matZoneSplat.SetFloat("_HeightDepth", (float) zone.ZoneSplat.HeightDepth);
            matZoneSplat.SetFloat("_BlendDepth", (float) zone.ZoneSplat.BlendDepth);
            matZoneSplat.SetFloat("_GlobalScale", (float) zone.ZoneSplat.GlobalScale);

            var displacement = zone.ZoneSplat.MoveDisplacement;
            matZoneSplat.SetVector("_MoveDisplacement", new Vector4(displacement.X, displacement.Y, displacement.Z, displacement.W));
            matZoneSplat.SetFloat("_Border", (float) zone.ZoneSplat.Border);
            var down = zone.ZoneSplat.Down;
            matZoneSplat.SetVector("_Down", new Vector4(down.X, down.Y, down.Z, 0));

            return goZoneTerrain;
        }
        return null;
    }

    /// <summary>
    /// Destroys the mesh the filter currently holds before assigning the given one.
    /// </summary>
    public static void AssignMesh(MeshFilter filter, Mesh mesh) {
        if (filter.mesh != null) {
            UnityEngine.Object.Destroy(filter.mesh);
            filter.mesh = null;
        }
        filter.mesh = mesh;
    }
}
