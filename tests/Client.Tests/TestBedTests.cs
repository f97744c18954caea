using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DarkTonic.MasterAudio;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Game.Data;
using TalGameCommon.Game.Helpers;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    /// <summary>The self-contained test beds of JOBS.md §6 that compute something, run on the stand-in engine.</summary>
    [Collection("engine")]
    public class TestBedTests
    {
        static string NewFolder()
        {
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
            Application.persistentDataPath = NewFolder();
            try {
                var test = new GameObject("ArtemisTest").AddComponent<ArtemisTest>();
                test.Count = 20;
                PlayerLoop.Step(0.02f);
                test.Spawn();

                // the world steps on real time, once per frame at most: 0.05 s a step
                Input.SetKey(KeyCode.RightArrow, true);
                for (int i = 0; i < 2; ++i) {
                    Thread.Sleep(60);
                    PlayerLoop.Step(0.02f);
                }
                Assert.Equal(2, test.World.Clock.Ticks);
                Assert.Equal(21, test.ActiveCount);

                var dump = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "world.data")).Deserialize<ASWorldDump.Snapshot>();
                Assert.Equal(2, dump.Ticks);
                Assert.Equal(21, dump.Characters.Count);
                // the keyboard character, spawned last at the origin: 2 steps at 5 units/s
                Assert.Equal(0.5f, dump.Characters[20].Position.X, 3);
                Assert.Equal(0.2f, dump.Characters[20].Radius);
                // the others wander at 2 units/s at most
                Assert.All(dump.Characters.GetRange(0, 20), c => Assert.InRange(c.Position.Length, 0f, 15f + 0.2f));

                test.Clear();
                Thread.Sleep(60);
                PlayerLoop.Step(0.02f);
                Assert.Equal(0, test.ActiveCount);
            } finally {
                Application.persistentDataPath = persistent;
                Input.ResetAll();
            }
        }

        [Fact]
        public void CollisionTestPlayerMovesOverTheTestGridUntilAWallStopsIt()
        {
            PlayerLoop.Reset();
            Input.ResetAll();
            var gridObject = new GameObject("CollisionTestGrid");
            gridObject.SetActive(false);
            var grid = gridObject.AddComponent<CollisionTestGrid>();
            grid.Area = new Rect(0f, 0f, 30f, 30f);
            grid.CellsW = grid.CellsH = 30;
            gridObject.SetActive(true);
            // the circle of radius 3 around cell (16, 10) blocks cells 13 to 19 of row 10
            Assert.Equal((byte)1, grid._Grid.GetCell(16, 10).a);
            Assert.Equal((byte)1, grid._Grid.GetCell(13, 10).a);
            Assert.Equal((byte)0, grid._Grid.GetCell(12, 10).a);
            Assert.Equal((byte)2, grid._Grid.GetCell(25, 25).a);

            var player = new GameObject("CollisionTestPlayer").AddComponent<CollisionTestPlayer>();
            player.GridCollision = grid;
            player.transform.position = new Vector3(9f, 0f, 10.5f);
            player.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            Input.SetKey(KeyCode.RightArrow, true);
            try {
                // six seconds at 1 unit per second would take it to x 15
                for (int i = 0; i < 300; ++i) {
                    PlayerLoop.Step(0.02f);
                }
            } finally {
                Input.ResetAll();
            }
            // its right edge rests on the wall at x 13
            Assert.Equal(12.75f, player.transform.position.x, 2);
            Assert.Equal(10.5f, player.transform.position.z, 3);
        }

        [Fact]
        public void CommandTestRunsItsSoundCommandToTheEndOrCancelsIt()
        {
            PlayerLoop.Reset();
            var audio = new GameObject("MasterAudio").AddComponent<MasterAudio>();
            var group = new GameObject("sfx_robe_quake_cast");
            group.transform.parent = audio.transform;
            var variation = new GameObject("quake1").AddComponent<SoundGroupVariation>();
            variation.transform.parent = group.transform;
            variation.GetComponent<AudioSource>().clip = AudioClip.Create("quake", 44100, 1, 44100, false);
            var test = new GameObject("CommandTest").AddComponent<CommandTest>();
            PlayerLoop.Step(0.1f);
            var runner = test.GetComponent<UKCommandRunner>();

            runner.Execute();
            Assert.True(runner.Command.IsExecuting());
            for (int i = 0; i < 12; ++i) {
                PlayerLoop.Step(0.1f);
            }
            // the one-second clip has run through
            Assert.True(runner.Command.IsFinishedSuccessful());
            Assert.False(runner.Command.IsExecuting());

            runner.Execute();
            PlayerLoop.Step(0.1f);
            runner.Cancel();
            Assert.True(runner.Command.IsFinishedError());
            Assert.False(runner.Command.IsFinishedSuccessful());
        }

        [Fact]
        public void TestYamlRoundTripsTheBagThroughYamlAndTheSmallerProtobuf()
        {
            PlayerLoop.Reset();
            var logs = new List<string>();
            Application.LogCallback listener = (message, stackTrace, type) => logs.Add(message);
            Application.logMessageReceived += listener;
            try {
                new GameObject("TestYaml").AddComponent<TestYaml>();
                PlayerLoop.Step(0.02f);
            } finally {
                Application.logMessageReceived -= listener;
            }

            Assert.Equal(4, logs.Count);
            Assert.Equal("TestYaml+Bag", logs[1]);
            Assert.Equal("TestYaml+Bag", logs[3]);
            Assert.True(int.Parse(logs[2]) < int.Parse(logs[0]));
        }

        [Fact]
        public void GameMathTestTellsPointsInsideTheTrapezoidFromThoseOutside()
        {
            PlayerLoop.Reset();
            var test = new GameObject("GameMathTest").AddComponent<GameMathTest>();
            test.From = new Vector2(0f, 0f);
            test.To = new Vector2(10f, 0f);
            test.FromSize = 2f;
            test.ToSize = 6f;
            test.Point = new GameObject("Point").transform;
            test.SendMessage("OnDrawGizmos");

            // halfway the trapezoid is 4 wide, so 2 to each side of the line
            Vec2 from = new Vec2(0f, 0f), to = new Vec2(10f, 0f);
            Assert.True(GameMathHelper.IsInsideSymetricTrapezoid(new Vec2(5f, 1.9f), from, to, 2f, 6f));
            Assert.False(GameMathHelper.IsInsideSymetricTrapezoid(new Vec2(5f, -2.1f), from, to, 2f, 6f));
            Assert.False(GameMathHelper.IsInsideSymetricTrapezoid(new Vec2(10.1f, 0f), from, to, 2f, 6f));
            var circle = GameMathHelper.GetSymetricTrapezoidEnclosingSphere(from, to, 2f, 6f);
            Assert.True(circle.a.DistTo(new Vec2(10f, 3f)) <= circle.b + 1e-4f);
        }

        [Fact]
        public void GameTimeTestMovesSmoothlyAfterItsNoisyTarget()
        {
            PlayerLoop.Reset();
            UnityEngine.Random.InitState(3);
            var test = new GameObject("GameTimeTest").AddComponent<GameTimeTest>();
            float last = 0f;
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
            Directory.CreateDirectory(Path.Combine(root, "Editor"));
            File.WriteAllLines(Path.Combine(root, "Greeter.cs"), new[] {
                "Debug.Log(\"Hello brave world\");",
                "string key = \"ITEM_NAME\"; string other = \"camelCase\";",
                "Show(\"not shown\"); // a comment",
            });
            File.WriteAllText(Path.Combine(root, "Editor", "Tool.cs"), "Show(\"Editor text here\");");
            var words = new GameObject("ListWords").AddComponent<ListWords>();
            words.Roots = new List<string> { root };
            words.OutputFile = Path.Combine(root, "words.po");

            for (int i = 0; i < 5 && !File.Exists(words.OutputFile); ++i) {
                PlayerLoop.Step(0.02f);
            }

            string po = File.ReadAllText(words.OutputFile);
            Assert.Contains("msgid \"hello brave world\"", po);
            Assert.DoesNotContain("item_name", po);
            Assert.DoesNotContain("camelcase", po);
            Assert.DoesNotContain("not shown", po);
            Assert.DoesNotContain("editor text", po);
        }
    }
}
