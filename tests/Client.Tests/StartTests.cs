using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Server;
using TalGame.Common.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// For the tests that drive the start: a fresh engine and persistent data folder, and both
    /// halves of the server stand-in on free ports; disposing points the start away again.
    /// </summary>
    public abstract class StartFixture : IDisposable
    {
        protected readonly GameServer server;
        protected readonly RestServer rest;

        protected StartFixture()
        {
            PlayerLoop.Reset();
            Input.ResetAll();
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            server = GameServer.Start(0);
            rest = RestServer.Start("http://127.0.0.1:" + GameServerTests.FreePort() + "/", "127.0.0.1:" + server.Port);
        }

        public virtual void Dispose()
        {
            Player.Program.PointAt(null);
            PlayerLoop.Reset();
            Input.ResetAll();
            server.Dispose();
            rest.Dispose();
        }
    }

    /// <summary>
    /// The start: stubs/Player's scenes from Bootstrap through the out-of-game menu into
    /// the game, against both halves of the server stand-in started in-process, driven through the
    /// player's console lines as a user would. The Player assembly is reached by name, so this file
    /// builds wherever the tests build.
    /// </summary>
    [Collection("engine")]
    public class StartTests
    {
        static void StepUntil(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(30);
            while (!condition() && DateTime.UtcNow < until)
            {
                PlayerLoop.Step(0.02f);
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Boots the start against the REST stand-in and runs until the menu shows.
        /// </summary>
        internal static void Boot(RestServer rest)
        {
            Player.Program.PointAt(rest.Prefix);
            Player.Program.Boot();
            GameServerTests.RunUntil(() => GameObject.Find("BootstrapSplash") == null && ClientConfig.Instance != null && Time.time > 1.5f);
        }

        /// <summary>
        /// Boots the start against the REST stand-in and joins the game as a user does (login, Play,
        /// Join), with a new account holding one character; the account signs up with a
        /// registration key of the test's own.
        /// </summary>
        internal static void BootAndJoin(RestServer rest, string account, string character)
        {
            rest.State.AddRegistrationKey(account + "-key");
            var session = rest.State.Signup(account, "secret1", account + "-key");
            rest.State.CreateCharacter(session, "local", new ApiClusterSync.CharacterCreation { Name = character });
            Boot(rest);
            foreach (var line in new[] { "key Space", "type Username " + account, "type Password secret1", "click Login", "click Play", "click Join" })
            {
                Player.Terminal.Lines.Enqueue(line);
            }
            Assert.True(GameServerTests.RunUntil(() => LocalControlled.Instance != null && LocalControlled.Instance.GetBodyState() != null && InputMode.Instance.IsInGameMoveEnabled, 30));
        }

        /// <summary>
        /// Bootstrap loads the menu scene and drops its splash, the settings point the client at the
        /// stand-in, and a user's login, the character's Play and the server's Join lead through
        /// loading into the game, where the player's body spawns under its control.
        /// </summary>
        [Fact]
        public void BootstrapLoginJoinAndLoadReachTheGame()
        {
            var program = Type.GetType("Player.Program, Player", true);
            var terminal = Type.GetType("Player.Terminal, Player", true);
            PlayerLoop.Reset();
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            using (var game = GameServer.Start(0))
            using (var rest = RestServer.Start("http://127.0.0.1:" + GameServerTests.FreePort() + "/", "127.0.0.1:" + game.Port))
            {
                rest.State.AddRegistrationKey("start-test");
                var session = rest.State.Signup("starter", "secret1", "start-test");
                rest.State.CreateCharacter(session, "local", new ApiClusterSync.CharacterCreation { Name = "Hero" });
                program.GetMethod("PointAt").Invoke(null, new object[] { rest.Prefix });
                try
                {
                    program.GetMethod("Boot").Invoke(null, null);
                    StepUntil(() => GameObject.Find("BootstrapSplash") == null && ClientConfig.Instance != null && Time.time > 1.5f);
                    Assert.True(SceneManager.GetSceneByName("Menu").isLoaded);
                    Assert.Equal(rest.Prefix + "cluster", ClientConfig.Instance.UrlApiCluster);

                    var lines = (ConcurrentQueue<string>)terminal.GetField("Lines").GetValue(null);
                    foreach (var line in new[] { "key Space", "type Username starter", "type Password secret1", "click Login", "click Play", "click Join" })
                    {
                        lines.Enqueue(line);
                    }
                    var menuState = terminal.GetProperty("MenuState");
                    StepUntil(() => (string)menuState.GetValue(null) == "GAME" && game.PeersInGame().Count == 1);
                    Assert.Equal("GAME", menuState.GetValue(null));
                    Assert.Single(game.PeersInGame());

                    StepUntil(() => LocalControlled.Instance != null && LocalControlled.Instance.GetBodyState() != null);
                    int own = LocalControlledManager.Instance.GetMainControlledEntityId();
                    Assert.NotNull(BodyManager.Instance.FindByEntityId(own));
                    Assert.Contains(game.World.Bodies(), it => it.Id == own);
                    // each zone with a terrain asset got its copy of the scene's terrain loader
                    var zones = UnityEngine.Object.FindObjectsOfType<MapZone>();
                    Assert.NotEmpty(zones);
                    Assert.All(zones, it => Assert.Equal("terrain_default", it.TerrainLoader.AssetName));

                    // the minimap shows where the body stands
                    Assert.True(GameServerTests.RunUntil(() => System.Text.RegularExpressions.Regex.IsMatch(GameObject.Find("Coordinates").GetComponent<TMPro.TextMeshProUGUI>().text, "^[0-9]+, [0-9]+$")));
                    // holding D walks the body on the server too
                    float startX = game.World.Bodies().Single(it => it.Id == own).Position.X;
                    Input.SetKey(KeyCode.D, true);
                    StepUntil(() => game.World.Bodies().Single(it => it.Id == own).Position.X > startX + 2f);
                    Input.SetKey(KeyCode.D, false);
                    Assert.True(game.World.Bodies().Single(it => it.Id == own).Position.X > startX + 2f);
                }
                finally
                {
                    program.GetMethod("PointAt").Invoke(null, new object[] { null });
                    PlayerLoop.Reset();
                }
            }
        }
    }
}
