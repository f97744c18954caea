using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalGameCommon.Data;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    /// <summary>The start's map generator makes a map file of a layout image, and MapSpawner builds the world from it.</summary>
    [Collection("engine")]
    public class MapSpawnTests
    {
        /// <summary>
        /// A layout of 3 x 2 zones through Player --map-generator, the map file it writes loaded as
        /// MapSpawner's TestMapFile.
        /// </summary>
        [Fact]
        public void MapGeneratorMakesTheMapFileOfALayoutAndMapSpawnerBuildsItsZones()
        {
            string dataPath = Application.dataPath;
            string folder = MapTests.NewFolder();
            try {
                PlayerLoop.Reset();
                string layout = Path.Combine(folder, "layout.png");
                string file = Path.Combine(folder, "generated.map");
                File.WriteAllBytes(layout, MapTests.Layout(48, 32).EncodeToPNG());
                Assert.Equal(0, Player.Program.Main(new[] { "--map-generator", layout, file }));

                // the world scene of the start, its map spawner on the map file
                PlayerLoop.Reset();
                new GameObject("ClientConfig").AddComponent<ClientConfig>();
                new GameObject("GlobalBalancing").AddComponent<GlobalBalancing>().Balancing = new Balancing { FarseerStaticCollisionCellsPerWorldUnit = 1f };
                Player.Scenes.Register();
                UnityEngine.SceneManagement.SceneManager.LoadScene("World");
                PlayerLoop.Step(0.02f);
                var spawner = MapSpawner.Instance;
                var go = spawner.gameObject;
                spawner.TestMapFile = file;
                spawner.enabled = true;
                for (int i = 0; i < 200 && go.GetComponent<ZoneCulling>().Zones.Count == 0; i++) {
                    PlayerLoop.Step(0.02f);
                }

                var zones = go.GetComponent<ZoneCulling>().Zones;
                Assert.Equal(6, zones.Count);
                var lakeZone = zones[3].transform;
                Assert.Equal(new Vector3(16, 0, 48), lakeZone.position);
                // the splat ground: the shared plane of 4 x 4 quads from the zone's corner, weighing grass and sand
                var ground = lakeZone.Find("ground/ground");
                Assert.Equal(new Vector3(0, 0, 32), ground.position);
                Assert.Equal(32, ground.GetComponent<MeshFilter>().sharedMesh.triangles.Length / 3);
                var splat = ground.GetComponent<MeshRenderer>().sharedMaterial;
                Assert.Equal(2f, splat.GetFloat("_SplatCount"));
                Assert.Equal(new[] { "grass", "sand" }, new[] { splat.GetTexture("_Tex0").name, splat.GetTexture("_Tex1").name });
                // no zone has a terrain to load
                Assert.All(zones, it => Assert.Null(it.TerrainLoader));
                // the pond: a low collider mesh of its outline, its water polygon, and low cells in the grid
                var pond = lakeZone.Find("colliders").GetComponentsInChildren<MeshCollider>().Single(c => !c.convex);
                Assert.Equal(1f, pond.sharedMesh.bounds.size.y);
                Assert.True(lakeZone.Find("PondWater(Clone)").GetComponent<Polygon2DCollider>().HullInLocalSpace.Count > 3);
                var grid = MapCurrent.Instance.GridCollision;
                Assert.Equal((byte)1, grid.GetCell(16, 48).a);
                Assert.Equal((byte)0, grid.GetCell(48, 48).a);
                Assert.Equal(2, MapCurrent.Instance.GetGroundTypeAt(new Vector3(48, 0, 48)).GroundId);
                // the road the generator laid, built again in the zones it crosses, with the road material
                var road = zones[2].transform.Find("roads/road_road");
                Assert.True(road.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
                Assert.NotNull(road.GetComponent<MeshRenderer>().sharedMaterial);
            } finally {
                Application.dataPath = dataPath;
            }
        }
    }
}
