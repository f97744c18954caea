using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    /// <summary>Generating a map with MapGenerator and its steps, and the rules that generating and spawning a map rest on.</summary>
    [Collection("engine")]
    public class MapTests
    {
        internal static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "maptests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A layout of zones of 16 pixels (32 world units): grass on the left 16 pixels, sand beyond,
        /// a lake in the upper left zone, a road across the lower zones.
        /// </summary>
        internal static Texture2D Layout(int width, int height)
        {
            var layout = new Texture2D(width, height);
            for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) {
                bool lake = (x - 8) * (x - 8) + (y - 24) * (y - 24) <= 25;
                layout.SetPixel(x, y, y == 8 || y == 9 ? MapGeneratorScenes.Road : lake ? MapGeneratorScenes.Lake : x < 16 ? MapGeneratorScenes.Grass : MapGeneratorScenes.Sand);
            }
            return layout;
        }

        /// <summary>
        /// The start's map generator (the map scene's steps) on a layout of 2 x 2 zones.
        /// </summary>
        internal static MapGenerator NewGenerator(int blurRadius = 0)
        {
            PlayerLoop.Reset();
            var g = MapGeneratorScenes.Generator(Layout(32, 32));
            g.Seed = 7;
            g.GroundSplatBlurRadius = blurRadius;
            return g;
        }

        [Fact]
        public void GeneratorRunsItsStepsOverTheZonesAndTheExportReadsBack()
        {
            string dataPath = Application.dataPath;
            Application.dataPath = NewFolder();
            try {
                var g = NewGenerator();
                g.Generate();
                var file = Path.Combine(Application.dataPath, "generated.map");
                File.WriteAllBytes(file, g.Export().Serialize());
                var map = File.ReadAllBytes(file).Deserialize<Map>();

                Assert.Equal(new Rect2(0, 0, 64, 64), map.Bounds);
                Assert.Equal(4, map.Zones.Count);
                Assert.Same(g.Zones[1], g.Zones[0].NextDoorRight);
                // ground ids from the splat ground, grass left and sand right
                Assert.Equal(16 * 16, map.Zones[0].Ground.Types.Count);
                Assert.Equal(1, map.Zones[0].GetGroundTypeAt(new Vec2(16, 24)).GroundId);
                Assert.Equal(2, map.Zones[3].GetGroundTypeAt(new Vec2(48, 48)).GroundId);
                Assert.Equal(new[] { "grass", "sand" }, map.Zones[0].ZoneSplat.TexNames);
                // the lake: an area around (16, 48) with its entity, a pond per zone as a low collider and polygon asset
                var lake = Assert.Single(map.Areas);
                Assert.Equal("Lake0", lake.Name);
                Assert.All(lake.Points, p => Assert.InRange(p.DistTo(new Vec2(16, 48)), 6f, 11f));
                Assert.Equal("fisher", Assert.Single(map.Zones[2].InitialEntityPositions).Template);
                Assert.Equal("PondWater", Assert.Single(map.Zones[2].PolygonAssets).Asset);
                Assert.Single(map.Zones[2].CollisionInformations, c => c.IsLow);
                // the road: one straight path, and a road mesh in each lower zone
                var road = Assert.Single(map.Paths);
                Assert.All(road.Points, p => Assert.Equal(18f, p.Y));
                Assert.True(g.Zones[0].transform.Find("path_road").GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
                // the road the Roads step laid along it, as a road graph
                var roads = Assert.Single(map.Roads);
                Assert.Equal(new object[] { "road", 3f, 0.5f }, new object[] { roads.Name, roads.WidthPath, roads.BorderPath });
                Assert.True(roads.Nodes.Count >= 2);
                Assert.All(roads.Nodes, n => Assert.InRange(n.Position.Y, 16f, 20f));
                Assert.All(roads.Nodes, n => Assert.NotEmpty(n.ConnectedViaIndex));
                // each zone of the 2 x 2 map has walls on its 2 open sides and the corner between
                Assert.All(map.Zones, z => Assert.Equal(3, z.CollisionInformations.Count(c => !c.IsLow)));
            } finally {
                Application.dataPath = dataPath;
            }
        }

        [Fact]
        public void RemoveMapMarksThePixelsInsideARemovalPolygon()
        {
            PlayerLoop.Reset();
            var g = new GameObject("Generator").AddComponent<MapGenerator>();
            g.ZoneSizeWorld = 32;
            g.ZoneSizePixels = 16;
            var cut = new GameObject("Root").AddComponent<WBRoot>().gameObject.CreateChild("cut");
            cut.AddComponent<WBRemoveContent>();
            cut.GetComponent<Polygon2DCollider>().HullInLocalSpace = new List<Vector2> { new Vector2(4, 4), new Vector2(28, 4), new Vector2(4, 28) };
            var step = new GameObject("RemoveMap").AddComponent<MapGeneratorStepRemoveMap>();
            step.Input_Generator = g;
            step.Input_ZonesX = step.Input_ZonesY = 2;
            step.Process();

            Assert.True(MapGeneratorStepRemoveMap.IsWorldRemoved(new Vector3(6, 0, 6), true, false, false));
            Assert.True(MapGeneratorStepRemoveMap.IsWorldRemoved(new Vector3(10, 0, 10), true, false, false));
            // beyond the long side, and for the road and grass masks only
            Assert.False(MapGeneratorStepRemoveMap.IsWorldRemoved(new Vector3(18, 0, 18), true, false, false));
            Assert.False(MapGeneratorStepRemoveMap.IsWorldRemoved(new Vector3(6, 0, 6), false, true, true));
        }

        [Fact]
        public void BlurringTheGroundSplatsSoftensTheSeamBetweenTwoAreas()
        {
            string dataPath = Application.dataPath;
            Application.dataPath = NewFolder();
            try {
                var g = NewGenerator(2);
                g.Generate();
                var splat = (Texture2D)g.Zones[0].transform.Find("ground").GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_TexSplat0");
                // sand (channel 1) starts at the last column of the bordered 18 pixels; blurred 2 pixels inwards
                Assert.Equal(0f, splat.GetPixel(14, 14).g);
                Assert.InRange(splat.GetPixel(15, 14).g, 0.1f, 0.3f);
                Assert.InRange(splat.GetPixel(17, 14).g, 0.5f, 0.7f);
            } finally {
                Application.dataPath = dataPath;
            }
        }

        [Fact]
        public void ZoneCullingShowsOnlyTheZonesWithinTheCullingDistanceOfTheFocus()
        {
            PlayerLoop.Reset();
            var zones = new List<MapZone>();
            for (int i = 0; i < 3; i++) {
                var zone = new GameObject("Zone" + i).AddComponent<MapZone>();
                zone.Zone = new Zone { AABB = new Rect2(i * 50, 0, i * 50 + 50, 50) };
                zone.gameObject.CreateChild("content");
                zones.Add(zone);
            }
            var focus = new GameObject("Focus");
            focus.transform.position = new Vector3(25, 0, 25);
            var culling = new GameObject("Culling").AddComponent<ZoneCulling>();
            culling.CullingDistance = 20;
            culling.Zones = zones;
            culling.ViewFocus = focus;
            PlayerLoop.Step(0.1f);
            PlayerLoop.Step(0.1f);
            // the next zone's centre is 50 away, beyond its radius 25 plus 20
            Assert.Equal(new[] { true, false, false }, zones.Select(z => z.transform.Find("content").gameObject.activeSelf));

            focus.transform.position = new Vector3(125, 0, 25);
            PlayerLoop.Step(0.1f);
            PlayerLoop.Step(0.1f);
            Assert.Equal(new[] { false, false, true }, zones.Select(z => z.IsVisible));
        }
    }
}
