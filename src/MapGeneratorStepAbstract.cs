/*
 * Base class for map generation steps, holding the shared generator inputs and lookup helpers. A
 * step exposes Process for whole-map work and ProcessZone for per-zone work, and IsEnabled says
 * whether it runs. Prepare clears the zone list cache, so later FindWBZoneBelow calls rescan the
 * scene for WBZone objects. Template and prefab lookups go first to the generator's prefab lists
 * and then to scene objects, caching scene hits. Biome-aware random picking combines the zone
 * lookup with each candidate's WBBiomeFilter.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class MapGeneratorStepAbstract : MonoBehaviour
{
    public MapGenerator Input_Generator;
    public float Input_ZonesX;
    public float Input_ZonesY;
    public float Info_GenerationTime;

    public abstract bool IsEnabled();

    public virtual void Process()
    {
    }

    public virtual void ProcessZone(WBZone zone, string zoneName, int zoneX, int zoneY)
    {
    }

    public virtual void Prepare()
    {
        wbZonesCache = null;
    }

    /// <summary>
    /// Mixes zone coordinates, a per-call seed and the generator seed. For example, x=2, y=3 and
    /// seed=1 give 16+27+1 = 44 plus Input_Generator.Seed.
    /// </summary>
    protected int ZoneSeed(int x, int y, int seed)
    {
        return x * x * x * x + y * y * y + seed * seed + Input_Generator.Seed;
    }

    protected GameObject FindTemplateOrPrefab(string name)
    {
        // Any exception from the prefab search, such as a null prefab list passed to Union, is
        // swallowed so the scene lookup still runs.
        try
        {
            // use the new object (maybe there are hot code changes)
            GameObject foundObject = Input_Generator.Prefabs.Union(Input_Generator.InGamePrefabDb.Prefabs).Where(it => it != null).FirstOrDefault(it => it.name == name);
            if (foundObject != null)
            {
                return foundObject;
            }
        }
        catch
        {
        }

        return FindTemplate(name);
    }

    readonly Dictionary<string, GameObject> templateCache = new Dictionary<string, GameObject>();

    protected GameObject FindTemplate(string name)
    {
        GameObject result = null;
        // A cached object that Unity has since destroyed compares equal to null, so it is dropped
        // and looked up again.
        if (templateCache.TryGetValue(name, out result))
        {
            if (result != null)
            {
                return result;
            }

            templateCache.Remove(name);
        }

        result = GameObject.Find(name);
        if (result != null)
        {
            templateCache[name] = result;
            return result;
        }

        // Misses are not cached, so every later call for the same name searches the scene again.
        Debug.LogWarningFormat("missing template {0}", name);
        return null;
    }

    protected T PickRandom<T>(List<T> list)
    {
        if (list.Count == 1)
        {
            return list[0];
        }

        return list[Random.Range(0, list.Count)];
    }

    List<WBZone> wbZonesCache;
    WBZone lastFindWBZoneBelowResult;

    protected WBZone FindWBZoneBelow(Vector3 worldPos)
    {
        // One-entry memo: consecutive queries inside the same zone skip the list scan.
        if (lastFindWBZoneBelowResult != null)
        {
            if (lastFindWBZoneBelowResult.Area.Contains(worldPos))
            {
                return lastFindWBZoneBelowResult;
            }
        }

        // The list is built once and reused until Prepare resets it to null.
        if (wbZonesCache == null)
        {
            wbZonesCache = FindObjectsOfType<WBZone>().ToList();
        }

        lastFindWBZoneBelowResult = wbZonesCache.FirstOrDefault(it => it.Area.Contains(worldPos));
        return lastFindWBZoneBelowResult;
    }

    protected GameObject PickRandomWithBiomeFilter(List<GameObject> list, Vector3 worldPos)
    {
        WBZone biome = FindWBZoneBelow(worldPos);
        // With no zone under the position there is no biome to filter by, so any entry may be
        // picked.
        if (biome == null)
        {
            return PickRandom(list);
        }

        List<GameObject> filteredList = list.Where(it =>
                                                   {
                                                       if (it == null)
                                                       {
                                                           return false;
                                                       }

                                                       var component = it.GetComponent<WBBiomeFilter>();
                                                       // An entry is kept if it has no WBBiomeFilter,
                                                       // accepts any biome, or names the zone's biome.
                                                       return component == null || component.AnyBiome || component.Biome == biome.Biome;
                                                   }).ToList();

        if (filteredList.Count == 0)
        {
            Debug.LogWarning(gameObject, gameObject);
            return null;
        }

        return PickRandom(filteredList);
    }

    protected Texture2D FindTex(string name)
    {
        var result = Input_Generator.Textures.FirstOrDefault(it => it.name == name);
        if (result == null)
        {
            Debug.LogWarningFormat("missing texture {0}", name);
        }

        return result;
    }

    public bool IsWorldPositionGenerated(Vector3 pos)
    {
        var generator = Input_Generator;
        // Integer casts truncate toward zero. With ZoneSizeWorld 100, x=250 maps to sector 2 and
        // z=-50 maps to sector 0.
        return IsSectorGenerated((int)(pos.x / generator.ZoneSizeWorld), (int)(pos.z / generator.ZoneSizeWorld));
    }

    public bool IsSectorGenerated(int x, int y)
    {
        var generator = Input_Generator;
        // Without sector limits every sector counts as generated.
        return !generator.IsSectorLimites || generator.SectorLimits.Contains(new Vector2(x, y));
    }

    public static void AssignMesh(MeshFilter filter, ProceduralToolkit.MeshDraft draft)
    {
        // The old mesh is destroyed before the new one is assigned, so replaced meshes do not pile
        // up.
        if (filter.mesh != null)
        {
            Destroy(filter.mesh);
            filter.mesh = null;
        }

        filter.mesh = draft.ToMesh();
    }
}
