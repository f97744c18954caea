/*
 * Inspector settings for the map generator: the splat material, layer lists, the names of the
 * layout textures, and serializable structs describing biome areas with their splat textures,
 * stamps and scatter prefabs, as well as paths and raster process layers. FindArea maps a colour
 * sampled from a layout to the nearest configured Area. SplatTexture gives value equality, so
 * matching texture settings compare equal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MapGeneratorConfig : MonoBehaviour
{
    public Material ZoneSplatMaterial;

    public List<PrefabInfoArea> PrefabInfoAreas;
    public List<ProcessLayer> ProcessLayers;
    /// <summary>
    /// Matched against texture names: MapGenerator lays out zones from the texture in its Textures
    /// list whose name equals LayoutGround, and Export reads roads from the one named LayoutPaths.
    /// </summary>
    public string LayoutGround = "grounds";
    public string LayoutPaths = "paths";

    [Serializable]
    public struct Area
    {
        public string Name;
        public Color Input;
        public Texture2D NoiseTexture;
        public List<SplatTexture> SplatTextures;
        public int NoiseOffset;
        public Vector2 NoiseRange;
        //Border blur
        public int BorderBlur;
        public AnimationCurve BorderBlurCurve;

        public List<Stamp> Stamps;
        public List<ScatterPrefab> ScatterPrefabs;
        public int DistanceSkipTinyDetail;
        public int DistanceSkipDetail;
        public int DistanceSkipImportant;
        public int DistanceSkipUnknown;

        /// <summary>
        /// Wraps the coordinates into the noise texture by adding w or h until they are
        /// non-negative, then taking the remainder, so x = -3 with w = 64 reads column 61. Without
        /// a noise texture every point gets (1, 1, 1, 1).
        /// </summary>
        public Vector4 GetNoiseAt(int x, int y, int w, int h)
        {
            if (NoiseTexture)
            {
                while(x < 0) x += w;
                while(y < 0) y += h;
                return NoiseTexture.GetPixel(x % w, y % h);
            }

            return new Vector4(1, 1, 1, 1);
        }
    }

    [Serializable]
    public struct SplatTexture : IEquatable<SplatTexture>
    {
        public Texture2D Texture;
        public float Depth;
        public float Height;
        
        public Vector4 Move;
        public float SplatAdd;

        public override bool Equals(object obj)
        {
            return obj is SplatTexture && this == (SplatTexture) obj;
        }

        public override int GetHashCode()
        {
            return Texture.GetHashCode() ^ Depth.GetHashCode() ^ Height.GetHashCode() ^ Move.GetHashCode();
        }

        public static bool operator ==(SplatTexture x, SplatTexture y)
        {
            // A difference below float.Epsilon can only be zero, so Depth and Height must match
            // exactly, Texture must compare equal and Move must differ by less than float.Epsilon;
            // SplatAdd is not compared and is also left out of the hash.
            return x.Texture == y.Texture && Mathf.Abs(x.Depth - y.Depth) < float.Epsilon &&
                   Mathf.Abs(x.Height - y.Height) < float.Epsilon && (x.Move - y.Move).magnitude < float.Epsilon;
        }

        public static bool operator !=(SplatTexture x, SplatTexture y)
        {
            return !(x == y);
        }

        public bool Equals(SplatTexture other)
        {
            return this == other;
        }
    }

    [Serializable]
    public struct Path
    {
        public string Name;
        public Material MaterialPath;
        public float WidthPath;
        public float BorderPath;
        public bool GenerateMesh;
        public RasterConfig RasterConfig;
    }

    [Serializable]
    public struct Stamp
    {
        public PrefabGroup PrefabGroup;
        public float Probability;
        public int Seed;
    }

    [Serializable]
    public struct ScatterPrefab
    {
        public string Name;
        public List<string> Templates;
        public float Density;
        public int Seed;
        public bool BakeIntoPrefabGroup;
    }

    [Serializable]
    public struct PrefabInfoArea
    {
        public string Name;
        public string Layer;
        public Color Input;
        public List<string> GameObjects;
        public RasterConfig RasterConfig;
        public bool IsColorFilter;
    }

    [Serializable]
    public struct PrefabInfo
    {
        public string Name;
        public GameObject Prefab;
    }

    public enum ProcessLayerType
    {
        LINES, AREAS, NODES, ONE_PER_AREA
    }
    
    [Serializable]
    public struct ProcessLayer
    {
        public string Name;
        public string Layer;
        public Color Input;
        public List<string> GameObjects;
        public RasterConfig RasterConfig;
        public bool IsColorFilter;
        public ProcessLayerType Type;
    }

    public List<Area> Areas;
    public List<Path> Paths;
    public Vector4 GlobalSplatMoveDisplacement;
    public float GlobalSplatTextureScale = 1;

    /// <summary>
    /// Returns the Area whose Input is nearest the colour by MapGeneratorHelper.ColorDist, and on a
    /// tie the earlier entry wins. Null comes back only when no distance falls below
    /// float.MaxValue, as with an empty list.
    /// </summary>
    public Area? FindArea(Color color)
    {
        Area? best = null;
        var bestDist = float.MaxValue;
        foreach (var area in Areas)
        {
            var d = MapGeneratorHelper.ColorDist(area.Input, color);
            if (d < bestDist)
            {
                bestDist = d;
                best = area;
            }
        }

        return best;
    }
}
