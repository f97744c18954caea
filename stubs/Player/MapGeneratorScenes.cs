// Part of the start (stubs/Player): the map generator, an editor tool, with the editor's part
// and no more (--map-generator <layout.png> <out.map>): a map scene's MapGenerator holding the
// layout, its config and its steps, then what the editor's Generate and Export do. The layout is
// painted in four colours: grass (0, 153, 0) and sand (230, 204, 77) grounds, lakes (0, 0, 255,
// each an area with a pond in every zone it touches) and roads (255, 0, 0, each a path and a
// road); 16 pixels make a zone of 32 world units, so its sides are multiples of 16. The map file
// is what MapSpawner.TestMapFile and the game-server stand-in (--map) load. Blank art.
using System;
using System.Collections.Generic;
using System.IO;
using TalGameCommon.Data;
using UnityEngine;

namespace Player
{
    public static class MapGeneratorScenes
    {
        public static readonly Color Grass = new Color(0f, 0.6f, 0f, 1f);
        public static readonly Color Sand = new Color(0.9f, 0.8f, 0.3f, 1f);
        public static readonly Color Lake = new Color(0f, 0f, 1f, 1f);
        public static readonly Color Road = new Color(1f, 0f, 0f, 1f);

        /// <summary>
        /// Generates the map of the layout image and exports it into the map file; the ground
        /// step's debug images go beside it, as the editor writes them into its Assets folder.
        /// </summary>
        public static int Run(string layoutFile, string mapFile)
        {
            var layout = new Texture2D(2, 2);
            if (!File.Exists(layoutFile) || !layout.LoadImage(File.ReadAllBytes(layoutFile)))
            {
                Console.WriteLine("[map-generator] cannot read the layout image " + layoutFile);
                return 1;
            }
            Application.dataPath = Path.GetDirectoryName(Path.GetFullPath(mapFile));
            var generator = Generator(layout);
            generator.Generate();
            var map = generator.Export();
            File.WriteAllBytes(mapFile, map.Serialize());
            Console.WriteLine(string.Format("[map-generator] {0}: {1} zones, {2} areas, {3} paths, {4} roads, bounds {5}",
                mapFile, map.Zones.Count, map.Areas.Count, map.Paths.Count, map.Roads.Count, map.Bounds));
            return 0;
        }

        /// <summary>
        /// The generator as a map scene holds it: the layout as its ground layer (named as the config
        /// names it) and its road pixels as the paths layer, grass and sand grounds, and the steps
        /// below it in their order: ground, lake areas, road paths, roads, ponds, map borders.
        /// </summary>
        public static MapGenerator Generator(Texture2D layout)
        {
            var go = new GameObject("MapGenerator");
            var generator = go.AddComponent<MapGenerator>();
            var config = generator.Config = go.AddComponent<MapGeneratorConfig>();
            config.ZoneSplatMaterial = new Material(Shader.Find("Zone/Splat"));
            var grass = new Texture2D(4, 4) { name = "grass" };
            var sand = new Texture2D(4, 4) { name = "sand" };
            config.Areas = new List<MapGeneratorConfig.Area> { Area("grass", Grass, grass), Area("sand", Sand, sand) };
            config.Paths = new List<MapGeneratorConfig.Path> { new MapGeneratorConfig.Path { Name = "road", WidthPath = 3, BorderPath = 0.5f, RasterConfig = Raster(go, false) } };
            generator.ZoneSizeWorld = 32;
            generator.ZoneSizePixels = 16;
            generator.ZoneGroundSegments = 4;
            generator.SplatSizeInPixels = 16;
            layout.name = config.LayoutGround;
            var paths = new Texture2D(layout.width, layout.height) { name = config.LayoutPaths };
            for (int y = 0; y < layout.height; y++)
            {
                for (int x = 0; x < layout.width; x++)
                {
                    paths.SetPixel(x, y, MapGeneratorHelper.ColorEq(layout.GetPixel(x, y), Road, 0.1f) ? Road : new Color(0f, 0f, 0f, 0f));
                }
            }
            paths.Apply();
            generator.Textures = new List<Texture2D> { layout, paths };
            generator.Prefabs = new List<GameObject>();
            var pond = new GameObject("Pond");
            pond.AddComponent<PolygonFromMapGeneratedArea>();
            pond.AddComponent<WBAdditionalColliders>();
            pond.AddComponent<WBCollisionHeight>().IsLow = true;
            pond.AddComponent<WBPolygonAsset>().Asset = "PondWater";
            generator.InGamePrefabDb = go.AddComponent<InGamePrefabDb>();
            generator.InGamePrefabDb.Prefabs = new List<GameObject> { GameObject.MakePrefab(pond) };
            generator.AssetTerrainDb = go.AddComponent<AssetTerrainDb>();
            generator.AssetTerrainDb.Terrains = new[] { new AssetTerrain { Tex = grass, GroundId = 1 }, new AssetTerrain { Tex = sand, GroundId = 2 } };

            Step<MapGeneratorStepGround>(go, config.LayoutGround);
            var areas = Step<MapGeneratorStepAreas>(go, config.LayoutGround);
            areas.Param_RasterConfig = Raster(go, true);
            areas.Param_AreaInfos = new List<MapGeneratorStepAreas.AreaInfo> { new MapGeneratorStepAreas.AreaInfo { Name = "Lake#", Type = "lake", Color = Lake, EntityTemplate = "fisher" } };
            var roadPaths = Step<MapGeneratorStepPaths>(go, config.LayoutGround);
            roadPaths.Param_RasterConfig = Raster(go, false);
            roadPaths.Param_PathInfos = new List<MapGeneratorStepPaths.PathInfo> { new MapGeneratorStepPaths.PathInfo { Name = "Road#", Type = "road", Color = Road } };
            Step<MapGeneratorStepRoads>(go, config.LayoutPaths);
            var ponds = Step<MapGeneratorStepPrefabInfoAreaPerZone>(go, config.LayoutGround);
            ponds.Param_Input = Lake;
            ponds.Param_IsColorFilter = ponds.Param_IsRemoveMapFilter = true;
            ponds.Param_GameObjects = new List<string> { "Pond" };
            ponds.Param_RasterConfig = Raster(go, true);
            go.CreateChild("MapBorders").AddComponent<MapGeneratorStepMapBorders>();
            return generator;
        }

        private static MapGeneratorConfig.Area Area(string name, Color input, Texture2D texture)
        {
            var splat = new MapGeneratorConfig.SplatTexture { Texture = texture, Depth = 1 };
            return new MapGeneratorConfig.Area { Name = name, Input = input, NoiseRange = new Vector2(0, 1), SplatTextures = new List<MapGeneratorConfig.SplatTexture> { splat } };
        }

        private static T Step<T>(GameObject generator, string layer) where T : MapGeneratorStepOneLayer
        {
            var step = generator.CreateChild(typeof(T).Name).AddComponent<T>();
            step.Param_LayerName = layer;
            return step;
        }

        private static RasterConfig Raster(GameObject generator, bool outline)
        {
            var raster = generator.CreateChild("Raster").AddComponent<RasterConfig>();
            raster.Config = new UKImageVectorization.RasterConfig { CellSize = 1, IsOutline = outline };
            return raster;
        }
    }
}
