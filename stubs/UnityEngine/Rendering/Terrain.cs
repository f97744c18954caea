// Part of the engine stand-in: Terrain, TerrainData and SplatPrototype, holders of a terrain's size,
// splat layers, splat map (alphamaps) and neighbours. The splat map starts with the first layer at
// full weight.
using System;

namespace UnityEngine
{
    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }

        internal Terrain leftNeighbor;
        internal Terrain topNeighbor;
        internal Terrain rightNeighbor;
        internal Terrain bottomNeighbor;

        public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom)
        {
            leftNeighbor = left;
            topNeighbor = top;
            rightNeighbor = right;
            bottomNeighbor = bottom;
        }
    }

    public sealed class SplatPrototype
    {
        public Texture2D texture { get; set; }
    }

    public sealed class TerrainData : Object
    {
        SplatPrototype[] layers = new SplatPrototype[0];
        float[,,] alphamaps = new float[512, 512, 0];

        /// <summary>The terrain's extent in world units.</summary>
        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);

        public int alphamapWidth {
            get { return alphamaps.GetLength(1); }
        }

        public int alphamapHeight {
            get { return alphamaps.GetLength(0); }
        }

        /// <summary>The splat layers; setting them resets the splat map to the first layer.</summary>
        public SplatPrototype[] splatPrototypes {
            get { return (SplatPrototype[])layers.Clone(); }
            set {
                layers = value == null ? new SplatPrototype[0] : (SplatPrototype[])value.Clone();
                int h = alphamapHeight, w = alphamapWidth;
                alphamaps = new float[h, w, layers.Length];
                if (layers.Length > 0) {
                    for (int y = 0; y < h; ++y) {
                        for (int x = 0; x < w; ++x) {
                            alphamaps[y, x, 0] = 1f;
                        }
                    }
                }
            }
        }

        /// <summary>Weights [y, x, layer] of the block starting at (x, y).</summary>
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            if (x < 0 || y < 0 || width < 0 || height < 0 || x + width > alphamapWidth || y + height > alphamapHeight) {
                throw new ArgumentException("Trying to access out-of-bounds terrain alphamap information.");
            }
            int n = alphamaps.GetLength(2);
            var result = new float[height, width, n];
            for (int j = 0; j < height; ++j) {
                for (int i = 0; i < width; ++i) {
                    for (int k = 0; k < n; ++k) {
                        result[j, i, k] = alphamaps[y + j, x + i, k];
                    }
                }
            }
            return result;
        }
    }
}
