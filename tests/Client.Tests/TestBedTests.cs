/*
 * Runs each test bed's scene through the player loop with simulated frames, key presses and real
 * sleeps, then checks what the bed computed against numbers worked out by hand. Bed boots the
 * named scene and steps two frames before fetching the component. Press holds a key down for one
 * frame and releases it on the next. Tests that touch process-wide state (persistent data path,
 * input, random seed, the loop itself) reset it first and restore it in finally. The collection
 * attribute keeps these tests from running in parallel with the other engine tests that share that
 * state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Player;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using TalGameCommon.Game.Data;
using TalGameCommon.Game.Helpers;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The self-contained test beds that compute something, as Player --test-bed NAME
    /// loads them (TestBedScenes), and the editor tools among them, run on the stand-in engine.
    /// </summary>
    [Collection("engine")]
    public class TestBedTests
    {
        /// <summary>
        /// Loads the bed's scene as Player --test-bed NAME does; its scripts have started.
        /// </summary>
        static T Bed<T>(string name) where T : Component
        {
            // A false return from Boot fails the test before any frame runs.
            Assert.True(TestBedScenes.Boot(name));
            // Two 20 ms frames run before the lookup, which returns null if the scene holds no
            // active T.
            PlayerLoop.Step(0.02f);
            PlayerLoop.Step(0.02f);
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        /// <summary>
        /// Down for one frame and up for the next, so a script polling the key sees exactly one
        /// down edge and one up edge per call.
        /// </summary>
        static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            PlayerLoop.Step(0.02f);
            Input.SetKey(key, false);
            PlayerLoop.Step(0.02f);
        }

        static string NewFolder()
        {
            // A GUID in "N" form has no hyphens and makes each folder unique, so no two tests read
            // or overwrite each other's files; nothing here deletes the folder.
            string dir = Path.Combine(Path.GetTempPath(), "testbed-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ArtemisTestStepsTheWorldOnItsClockAndDumpsIt()
        {
            PlayerLoop.Reset();
            Input.ResetAll();
            string persistent = Application.persistentDataPath;
            // Redirected so the bed writes world.data into an empty folder; the old path is kept
            // and restored in finally.
            Application.persistentDataPath = NewFolder();
            try {
                var test = Bed<ArtemisTest>("ArtemisTest");
                // F1, the inspector's Spawn
                Press(KeyCode.F1);
                // Read after the spawn, so the assertions below count only the steps taken while
                // the arrow is held.
                long ticks = test.World.Clock.Ticks;

                // the world steps on real time, once per frame at most: 0.05 s a step
                Input.SetKey(KeyCode.RightArrow, true);
                // Each 60 ms sleep is longer than the 0.05 s step, and the world steps at most
                // once per frame, so each frame adds exactly one tick: two frames give ticks + 2.
                for (int i = 0; i < 2; ++i) {
                    Thread.Sleep(60);
                    PlayerLoop.Step(0.02f);
                }
                Assert.Equal(ticks + 2, test.World.Clock.Ticks);
                // Twenty wanderers plus the keyboard character make 21.
                Assert.Equal(21, test.ActiveCount);

                // The bed writes this dump during the frames above; reading it checks the saved
                // state against the live world.
                var dump = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "world.data")).Deserialize<ASWorldDump.Snapshot>();
                Assert.Equal(ticks + 2, dump.Ticks);
                Assert.Equal(21, dump.Characters.Count);
                // the keyboard character, spawned last at the origin: 2 steps at 5 units/s
                Assert.Equal(0.5f, dump.Characters[20].Position.X, 3);
                Assert.Equal(0.2f, dump.Characters[20].Radius);
                // the others wander at 2 units/s at most
                Assert.All(dump.Characters.GetRange(0, 20), c => Assert.InRange(c.Position.Length, 0f, 15f + 0.2f));

                // F2, the inspector's Clear
                Input.SetKey(KeyCode.RightArrow, false);
                // The arrow is released first so this frame only clears.
                Press(KeyCode.F2);
                // Another sleep past the step length lets one world step run after Clear, so the
                // count reads 0.
                Thread.Sleep(60);
                PlayerLoop.Step(0.02f);
                Assert.Equal(0, test.ActiveCount);
            } finally {
                // Restored even when an assertion fails, so later tests see the original path and
                // no held keys.
                Application.persistentDataPath = persistent;
                Input.ResetAll();
            }
        }

        [Fact]
        public void CollisionTestPlayerMovesOverTheTestGridUntilAWallStopsIt()
        {
            PlayerLoop.Reset();
            Input.ResetAll();
            // a 30 x 30 grid of 30 x 30 cells
            var player = Bed<CollisionTestPlayer>("CollisionTestPlayer");
            // The grid is checked before any movement, so a failure here points at the bed's setup
            // and not at the collision.
            var grid = player.GridCollision;
            // the circle of radius 3 around cell (16, 10) blocks cells 13 to 19 of row 10
            Assert.Equal((byte)1, grid._Grid.GetCell(16, 10).a);
            Assert.Equal((byte)1, grid._Grid.GetCell(13, 10).a);
            Assert.Equal((byte)0, grid._Grid.GetCell(12, 10).a);
            // A different cell value is expected at (25, 25), so the grid holds more than one
            // non-zero kind.
            Assert.Equal((byte)2, grid._Grid.GetCell(25, 25).a);

            // the player box, 0.5 wide, starts at (9, 10.5)
            Assert.Equal(new Vector3(9f, 0f, 10.5f), player.transform.position);
            // Held for all 300 frames; the finally releases it even if stepping throws.
            Input.SetKey(KeyCode.RightArrow, true);
            try {
                // six seconds at 1 unit per second would take it to x 15
                for (int i = 0; i < 300; ++i) {
                    // 300 frames of 0.02 s make six seconds.
                    PlayerLoop.Step(0.02f);
                }
            } finally {
                Input.ResetAll();
            }
            // its right edge rests on the wall at x 13
            Assert.Equal(12.75f, player.transform.position.x, 2);
            // z never changes, so the wall stops the box without pushing it sideways.
            Assert.Equal(10.5f, player.transform.position.z, 3);
        }

        [Fact]
        public void CommandTestRunsItsSoundCommandToTheEndOrCancelsIt()
        {
            PlayerLoop.Reset();
            // its Execute and Cancel buttons are the immediate-mode GUI's: the test presses them
            var runner = Bed<CommandTest>("CommandTest").GetComponent<UKCommandRunner>();

            // Called directly on the runner component, the way the GUI button would call it.
            runner.Execute();
            Assert.True(runner.Command.IsExecuting());
            // 12 frames of 0.1 s make 1.2 s, past the clip's one second.
            for (int i = 0; i < 12; ++i) {
                PlayerLoop.Step(0.1f);
            }
            // the one-second clip has run through
            Assert.True(runner.Command.IsFinishedSuccessful());
            Assert.False(runner.Command.IsExecuting());

            // The same runner is reused: a second Execute restarts the finished command.
            runner.Execute();
            PlayerLoop.Step(0.1f);
            // Cancelled after one 0.1 s frame, well before the clip ends, so the command must
            // finish with an error and not with success.
            runner.Cancel();
            Assert.True(runner.Command.IsFinishedError());
            Assert.False(runner.Command.IsFinishedSuccessful());
        }

        [Fact]
        public void TestYamlRoundTripsTheBagThroughYamlAndTheSmallerProtobuf()
        {
            PlayerLoop.Reset();
            var logs = new List<string>();
            // Every message logged while the bed boots is captured in order, whatever its type.
            Application.LogCallback listener = (message, stackTrace, type) => logs.Add(message);
            Application.logMessageReceived += listener;
            try {
                Bed<TestYaml>("TestYaml");
            } finally {
                // Removed in finally so the listener never outlives this test.
                Application.logMessageReceived -= listener;
            }

            // The bed logs four messages: a size, the round-tripped object's type, another size,
            // and the type again.
            Assert.Equal(4, logs.Count);
            Assert.Equal("TestYaml+Bag", logs[1]);
            Assert.Equal("TestYaml+Bag", logs[3]);
            // Both sizes must parse as integers, and the second must be smaller than the first.
            Assert.True(int.Parse(logs[2]) < int.Parse(logs[0]));
        }

        [Fact]
        public void GameMathTestTellsPointsInsideTheTrapezoidFromThoseOutside()
        {
            PlayerLoop.Reset();
            // from (0, 0), 2 wide, to (10, 0), 6 wide
            Bed<GameMathTest>("GameMathTest").SendMessage("OnDrawGizmos");

            // halfway the trapezoid is 4 wide, so 2 to each side of the line
            Vec2 from = new Vec2(0f, 0f), to = new Vec2(10f, 0f);
            // 1.9 is just inside the half width of 2 at x 5.
            Assert.True(GameMathHelper.IsInsideSymetricTrapezoid(new Vec2(5f, 1.9f), from, to, 2f, 6f));
            // -2.1 is just outside on the other side, so both sides of the line are checked.
            Assert.False(GameMathHelper.IsInsideSymetricTrapezoid(new Vec2(5f, -2.1f), from, to, 2f, 6f));
            // x 10.1 is past the far end, so the length is bounded as well as the width.
            Assert.False(GameMathHelper.IsInsideSymetricTrapezoid(new Vec2(10.1f, 0f), from, to, 2f, 6f));
            // The result's a is the centre and b the radius.
            var circle = GameMathHelper.GetSymetricTrapezoidEnclosingSphere(from, to, 2f, 6f);
            // (10, 3) is a far corner (half of the 6 width), so it must lie inside the circle,
            // with 1e-4 slack for rounding.
            Assert.True(circle.a.DistTo(new Vec2(10f, 3f)) <= circle.b + 1e-4f);
        }

        [Fact]
        public void GameTimeTestMovesSmoothlyAfterItsNoisyTarget()
        {
            PlayerLoop.Reset();
            // A fixed seed makes the noisy target repeat from run to run, so the range below holds
            // every time.
            UnityEngine.Random.InitState(3);
            var test = Bed<GameTimeTest>("GameTimeTest");
            float last = 0f;
            // 200 frames of 0.05 s make ten seconds; x must never decrease between frames.
            for (int i = 0; i < 200; ++i) {
                PlayerLoop.Step(0.05f);
                Assert.True(test.transform.position.x >= last);
                last = test.transform.position.x;
            }
            // ten seconds at about 2 units per second
            Assert.InRange(last, 15f, 25f);
        }

        [Fact]
        public void ListWordsWritesThePhrasesOfItsRootsAsPoEntries()
        {
            PlayerLoop.Reset();
            string root = NewFolder();
            // Files under a folder named Editor must not be read: the text in Tool.cs stays out of
            // the output.
            Directory.CreateDirectory(Path.Combine(root, "Editor"));
            // Each line tests one rule: a plain phrase is kept, an all-caps key and a camelCase
            // word are dropped, and so is the string on a line with a // comment.
            File.WriteAllLines(Path.Combine(root, "Greeter.cs"), new[] {
                "Debug.Log(\"Hello brave world\");",
                "string key = \"ITEM_NAME\"; string other = \"camelCase\";",
                "Show(\"not shown\"); // a comment",
            });
            File.WriteAllText(Path.Combine(root, "Editor", "Tool.cs"), "Show(\"Editor text here\");");
            // Added straight to a new object and not through a scene; Roots and OutputFile are set
            // before the first frame runs it.
            var words = new GameObject("ListWords").AddComponent<ListWords>();
            words.Roots = new List<string> { root };
            words.OutputFile = Path.Combine(root, "words.po");

            // Up to five frames, stopping as soon as the output file exists.
            for (int i = 0; i < 5 && !File.Exists(words.OutputFile); ++i) {
                PlayerLoop.Step(0.02f);
            }

            string po = File.ReadAllText(words.OutputFile);
            // The phrase appears lower-cased as a msgid.
            Assert.Contains("msgid \"hello brave world\"", po);
            Assert.DoesNotContain("item_name", po);
            Assert.DoesNotContain("camelcase", po);
            Assert.DoesNotContain("not shown", po);
            Assert.DoesNotContain("editor text", po);
        }

        [Fact]
        public void FootstepTestSpawnerKeepsTheNewestFootstepsAndLetsTheRestFade()
        {
            PlayerLoop.Reset();
            UnityEngine.Random.InitState(4);
            // a step every 1, kept 2 s, the newest three: the test moves the spawner itself
            var spawner = Bed<FootstepTestSpawner>("FootstepTestSpawner");
            // Disabled so only the test moves the spawner.
            spawner.GetComponent<TimeCheckCube>().enabled = false;

            // a step each frame, right foot first: the queue drops the oldest beyond three
            for (int i = 1; i <= 6; ++i) {
                // 1.5 units per frame, so the step index is x / 1.5.
                spawner.transform.position = new Vector3(1.5f * i, 0f, 0f);
                PlayerLoop.Step(0.1f);
                // The count rises 1, 2, 3 and then stays at 3: each new step past three drops the
                // oldest.
                Assert.Equal(Math.Min(i, 3), FootstepDestroyer.Instances.Count);
            }
            // Each footstep is reduced to its name and step index and sorted, so the check does
            // not depend on queue order.
            var live = FootstepDestroyer.Instances.ConvertAll(it => it.name + " " + Mathf.RoundToInt(it.transform.position.x / 1.5f));
            live.Sort();
            // Steps 4, 5 and 6 remain; with the right foot first, odd steps are right and even
            // steps left.
            Assert.Equal(new List<string> { "left(Clone) 4", "left(Clone) 6", "right(Clone) 5" }, live);

            // standing still, reused and new footsteps alike fade out after their duration
            for (int i = 0; i < 25; ++i) {
                PlayerLoop.Step(0.1f);
            }
            Assert.Empty(FootstepDestroyer.Instances);
            // faded ones have left the queue: two new steps evict nothing
            for (int i = 7; i <= 8; ++i) {
                spawner.transform.position = new Vector3(1.5f * i, 0f, 0f);
                PlayerLoop.Step(0.1f);
            }
            Assert.Equal(2, FootstepDestroyer.Instances.Count);
        }

        [Fact]
        public void BodyTesterSpawnsFourBodiesBakedWithAWeaponAndArmorOfTheFactorysDbs()
        {
            PlayerLoop.Reset();
            Bed<BodyTester>("BodyTester");
            // Ten frames of 0.05 s give the tester half a second to spawn and bake.
            for (int i = 0; i < 10; ++i) {
                PlayerLoop.Step(0.05f);
            }
            var bodies = UnityEngine.Object.FindObjectsOfType<EquipmentState>();
            Assert.Equal(4, bodies.Length);
            foreach (var body in bodies) {
                Assert.Contains(body.Weapon, new[] { "staff", "sword", "bow" });
                Assert.Contains(body.Armor, new[] { "armor_cloth", "armor_leather", "armor_plate" });
                // The count is read from the mesh baked under the body's Root child.
                Assert.Equal(3, body.transform.Find("Root").GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.vertexCount);
            }
        }

        [Fact]
        public void RandomInputStateWandersTheBodyThatLocalTestControllerMovesInsideItsCircle()
        {
            PlayerLoop.Reset();
            Input.ResetAll();
            // The seed fixes the wander targets and idle times.
            UnityEngine.Random.InitState(5);
            // the body (speed 3) wanders within 5 of (10, 0, 10), idling up to 1 s at each target
            var wander = Bed<RandomInputState>("LocalTestController");
            var state = wander.GetComponent<BodyState>();
            var body = wander.gameObject;

            int arrivals = 0;
            bool moving = false;
            for (int i = 0; i < 400; ++i) {
                PlayerLoop.Step(0.05f);
                Assert.True(InputMode.Instance.IsInGameMoveEnabled);
                // The wander radius of 5 gets 0.2 slack for the last step of motion before
                // arrival.
                Assert.InRange(Vector3.Distance(body.transform.position, wander.Center), 0f, 5.2f);
                // An arrival is counted only when the body goes from moving to still, so a long
                // idle counts once.
                if (moving && state.Movement == Vector3.zero) {
                    ++arrivals;
                }
                // 400 frames of 0.05 s make twenty seconds.
                moving = state.Movement != Vector3.zero;
            }
            // twenty seconds at 3 units per second, idling up to a second at each target
            Assert.InRange(arrivals, 3, 40);
        }

        [Fact]
        public void WallToolChainsItsPartsConnectorToConnectorAlongThePath()
        {
            PlayerLoop.Reset();
            var parts = new List<GameObject>();
            foreach (var name in new[] { "wall_a", "wall_b" }) {
                // Each part is a prefab with connectors 1 unit left and right, normals pointing
                // outward, so a part spans 2 units.
                var part = GameObject.MakePrefab(new GameObject(name));
                foreach (var side in new[] { Vector3.left, Vector3.right }) {
                    var connector = part.CreateChild("connector").AddComponent<WallToolConnector>();
                    connector.transform.localPosition = side;
                    connector.Normal = side;
                }
                parts.Add(part);
            }
            var go = new GameObject("WallTool");
            // Inactive while configured, so the tool first runs with every field below already
            // set.
            go.SetActive(false);
            go.AddComponent<PathTool>().Points = new List<Vector2> { new Vector2(0f, 0f), new Vector2(10f, 0f) };
            var wall = go.AddComponent<WallTool>();
            wall.Parts = parts;
            wall.Fit = 0.5f;
            wall.Limit = 20;
            wall.GoalThreshold = 0.5f;
            wall.DistThreshold = 2f;
            wall.FailThreshold = 3f;
            go.SetActive(true);
            // One frame after activation builds the wall.
            PlayerLoop.Step(0.1f);

            // parts 2 long, from the first path point until the open end reaches the last
            var placed = new List<float>();
            foreach (Transform child in go.transform) {
                placed.Add(child.localPosition.x);
                Assert.Equal(0f, child.localPosition.z, 3);
            }
            // The first part's left connector sits on the path start at 0, so its centre is at 1;
            // each next part goes 2 further, and the fifth, centred at 9, reaches the last point
            // at 10.
            Assert.Equal(new List<float> { 1f, 3f, 5f, 7f, 9f }, placed.ConvertAll(x => (float)Math.Round(x, 3)));
        }

        [Fact]
        public void GraphToolExportsItsPathsAsAGraphAndImportsItBack()
        {
            PlayerLoop.Reset();
            var tool = new GameObject("GraphTool").AddComponent<GraphTool>();
            tool.gameObject.CreateChild("a").AddComponent<PathTool>().Points = new List<Vector2> { new Vector2(0f, 0f), new Vector2(3f, 4f), new Vector2(3f, 10f) };
            tool.gameObject.CreateChild("b").AddComponent<PathTool>().Points = new List<Vector2> { new Vector2(3f, 12f), new Vector2(20f, 12f) };
            // Connection points are added before export; the export uses them as graph vertices.
            tool.AddMissingConnectionPoints();

            // (3, 10) and (3, 12) lie within the default radius 5: one vertex joins the paths
            var graph = tool.Export();
            Assert.Equal(3, graph.Vertices.Count);
            // Path a's length is 5 from (0, 0) to (3, 4) plus 6 up to (3, 10), making 11.
            Assert.Equal(new[] { 0, 1, 11f }, new[] { graph.Edges[0].SrcVertexIdx, graph.Edges[0].DstVertexIdx, graph.Edges[0].Length });
            // Path b runs from (3, 12) to (20, 12), 17 long.
            Assert.Equal(new[] { 1, 2, 17f }, new[] { graph.Edges[1].SrcVertexIdx, graph.Edges[1].DstVertexIdx, graph.Edges[1].Length });

            var copy = new GameObject("GraphTool").AddComponent<GraphTool>();
            // A fresh tool rebuilds its connection points from the graph alone.
            copy.Import(graph);
            Assert.Equal(3, copy.ConnectionPoints.Count);
            // The middle point joins both paths.
            Assert.Equal(2, copy.ConnectionPoints[1].Paths.Count);
        }

        [Fact]
        public void MapFileDebugFillsThePathAndAreaToolsItsMarkersBring()
        {
            PlayerLoop.Reset();
            var map = new Map {
                Version = 1,
                Paths = new List<MapPath> { new MapPath { Name = "road", Points = new List<Vec2> { new Vec2(0f, 0f), new Vec2(5f, 0f) } } },
                Areas = new List<MapArea> { new MapArea { Name = "lake", Points = new List<Vec2> { new Vec2(0f, 0f), new Vec2(4f, 0f), new Vec2(0f, 4f) } } },
                Zones = new List<Zone>(),
            };
            var debug = new GameObject("MapFileDebug").AddComponent<MapFileDebug>();
            // One ground segment per zone and a 32-unit zone size; the map has no zones.
            debug.ZoneGroundSegments = 1;
            debug.ZoneSizeWorld = 32f;
            debug.Load(map);
            // Loading the same map twice must replace and not add: the counts below hold after the
            // second load.
            debug.Load(map);

            Assert.Equal(5, debug.Root.transform.childCount);
            var road = debug.Root.transform.Find("paths/road");
            Assert.Single(road.GetComponents<PathTool>());
            Assert.Equal(new Vector2(5f, 0f), road.GetComponent<PathTool>().Points[1]);
            var lake = debug.Root.transform.Find("areas/lake");
            Assert.Single(lake.GetComponents<Polygon2DCollider>());
            // The triangle's three points make the whole hull.
            Assert.Equal(3, lake.GetComponent<Polygon2DCollider>().HullInLocalSpace.Count);
        }
    }
}
