/*
 * Checks the client's whole path to the game server: each test's constructor starts a game server
 * on a port it picks itself and a REST server that lists it, opens an account session with one
 * character, builds the bootstrap scene objects and records every entered GameState and chosen
 * messenger notifications. The tests call Join, which goes through NewSession, and then pump the
 * player loop with RunUntil until the expected state or message turns up. They then check both the
 * client singletons and the server's peers. Dispose disconnects the client before it stops both
 * servers and resets the player loop. The "engine" collection keeps these tests from running in
 * parallel with the others that share the same singletons, and those tests reuse Bootstrap,
 * FreePort and RunUntil.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using PrilaRia;
using Server;
using TalGame.Common;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The connection to the game server (Game and its states over the Photon stand-in) against the
    /// game-server stand-in on a free loopback port, with the objects of the first scene.
    /// </summary>
    [Collection("engine")]
    public class GameServerTests : IDisposable
    {
        private readonly GameServer server;
        private readonly RestServer rest;
        private readonly Sessions.Session account;
        private readonly Sessions.Character character;
        private readonly Game game;
        private readonly GameObject root;
        /// <summary>
        /// Every GameState the client enters, in order, filled by the "state.enter" listener; tests
        /// compare whole sequences against it, so it must be cleared before a phase that is checked
        /// on its own.
        /// </summary>
        private readonly List<GameState> states = new List<GameState>();
        /// <summary>
        /// The names of the four gameserver notifications and popup texts prefixed "popup: ", in
        /// the order they arrive.
        /// </summary>
        private readonly List<string> messages = new List<string>();

        public GameServerTests()
        {
            // Reset here and again in Dispose, so each test starts the player loop from the same
            // point.
            PlayerLoop.Reset();
            // Port 0 is passed and the port actually used is read back from server.Port for the
            // server list and for Join.
            server = GameServer.Start(0);
            // The REST server gets its own loopback port from FreePort and lists the game server
            // under its loopback address and port.
            rest = RestServer.Start("http://127.0.0.1:" + FreePort() + "/", "127.0.0.1:" + server.Port);
            // A fresh 32-digit hex Guid in the account name keeps sessions from earlier tests from
            // colliding with this one.
            account = Sessions.Open("account-" + Guid.NewGuid().ToString("N"), "alice");
            character = Sessions.AddCharacter(account.AccountId, "Alice");

            root = Bootstrap(rest, out game);
            UKMessenger.AddListener<GameState>("state.enter", root, it => states.Add(it));
            foreach (var key in new[] { "gameserver.connected", "gameserver.char_selected", "gameserver.loading_done", "gameserver.disconnected" })
            {
                string name = key;
                UKMessenger.AddListener(name, root, () => messages.Add(name));
            }
            UKMessenger.AddListener<string>("popup.show", root, it => messages.Add("popup: " + it));
            // One frame of 1/60 s runs before the session id and character id are written to
            // NewSession.Instance.
            PlayerLoop.Step(1f / 60f);

            // These are the ids the join logs in and selects with; the server peer's session and
            // character are later compared against them.
            NewSession.Instance.SessionId = account.Id;
            NewSession.Instance.ClusterCharacterId = character.Id;
        }

        public void Dispose()
        {
            // The client disconnects first, while the server it talks to is still up.
            game.Disconnect();
            server.Dispose();
            rest.Dispose();
            PlayerLoop.Reset();
        }

        internal static int FreePort()
        {
            // Binding port 0 makes the system pick a free loopback port; stopping the listener
            // frees that port again for the caller.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Joins the server as the character list does (NewSession.NextConnect).
        /// </summary>
        private void Join()
        {
            NewSession.Instance.NextConnect("127.0.0.1:" + server.Port, "TalGameRpg");
        }

        /// <summary>
        /// Runs frames until condition holds, each as long as the real time it took, since the
        /// client mixes game time (WaitForSeconds) and real time (the peer's service rate).
        /// </summary>
        /// <summary>
        /// The first scene's services that reach the game server through the REST stand-in's
        /// server list, as the bootstrap scene holds them (without loading the map).
        /// </summary>
        internal static GameObject Bootstrap(RestServer rest, out Game game)
        {
            // The services hang on one root object, which also serves as the owner passed to the
            // messenger listeners.
            var root = new GameObject("Bootstrap");
            root.AddComponent<ClientConfig>().ServerListUrl = rest.Prefix + "servers";
            root.AddComponent<DataServicePing>();
            root.AddComponent<DataServiceServers>();
            root.AddComponent<GameListener>();
            game = root.AddComponent<Game>();
            root.AddComponent<Session>();
            root.AddComponent<NewSession>();
            root.AddComponent<InvokeManager>();
            // DontLoadAndSpawnMap lets loading finish without the map scene.
            root.AddComponent<Loader>().DontLoadAndSpawnMap = true;
            root.AddComponent<GlobalBalancing>();
            root.AddComponent<Items>();
            root.AddComponent<Skills>();
            return root;
        }

        /// <summary>
        /// Checks the condition before every frame, so a condition that is already true returns
        /// true with no frame stepped. Otherwise it sleeps 2 ms and steps by the real time since
        /// the previous step; the first step counts from the start. For example, a check at 0 s
        /// followed by a wake at 0.0025 s steps 0.0025 s. It returns false once more than seconds
        /// have passed; with a condition of () =&gt; false it just runs frames for that long.
        /// </summary>
        internal static bool RunUntil(Func<bool> condition, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                Thread.Sleep(2);
                double now = clock.Elapsed.TotalSeconds;
                PlayerLoop.Step((float)(now - last));
                last = now;
            }
            return true;
        }

        [Fact]
        public void ConnectLogsInWithTheSessionAndSelectsTheCharacter()
        {
            Join();

            Assert.True(RunUntil(() => messages.Contains("gameserver.char_selected")), string.Join(", ", messages));
            // Only the first five states are compared, because InGame may already follow once
            // char_selected has arrived.
            Assert.Equal(new[] { GameState.WaitForConnect, GameState.ProtocolVersion, GameState.LoginSignup, GameState.ChooseCharacter, GameState.Loading }, states.Take(5));
            Assert.Equal(new[] { "gameserver.connected", "gameserver.char_selected" }, messages);
            // Single also asserts that exactly one peer is connected.
            var peer = server.Peers().Single();
            Assert.Equal(account.Id, peer.Session.Id);
            Assert.Equal(character.Id, peer.Character.Id);
            Assert.Equal(character.Id, Session.Instance.LastSelectedCharacterId);
            Assert.Equal("local", NewSession.Instance.ServerName);
        }

        [Fact]
        public void LoadingReceivesTheWorldAndEntersTheGame()
        {
            Join();

            // The messages are joined into the failure text to show how far the connection got.
            Assert.True(RunUntil(() => game.State == GameState.InGame), string.Join(", ", messages));
            Assert.Contains("gameserver.loading_done", messages);
            Assert.Equal(server.World.Map.Bounds, LoadingState.Instance.Map.Bounds);
            Assert.Single(LoadingState.Instance.Map.Zones);
            Assert.Equal(server.World.MapInfo.BinaryHash, LoadingState.Instance.MapInfo.BinaryHash);
            // The item definitions must arrive in the same order as the server world holds them,
            // compared by name.
            Assert.Equal(server.World.StaticBalancingContainer.ItemDefinitions.Definitions.Select(it => it.Name), Items.Instance.ItemDefinitions.Definitions.Select(it => it.Name));
            Assert.Equal(2, Skills.Instance.SkillDefinitions.Definitions.Length);
            // Same asserts that GlobalBalancing holds the very container that loading received,
            // not an equal copy.
            Assert.Same(LoadingState.Instance.StaticBalancingContainer, GlobalBalancing.Instance.StaticBalancingContainer);
            Assert.True(Session.Instance.AutomaticallyConnectIntoTheGame);
            // Frames run again because the client can reach InGame before the server counts the
            // peer as in game.
            Assert.True(RunUntil(() => server.PeersInGame().Count == 1));
        }

        [Fact]
        public void TheServerAssignsABodyAndAnswersMovement()
        {
            var events = new List<EventData>();
            // The listeners are added before Join, so the AssignBody sent while entering is not
            // missed.
            game.MessageBus.AddListener<EventCode, EventData>(EventCode.AssignBody, root, it => events.Add(it));
            game.MessageBus.AddListener<EventCode, EventData>(EventCode.InputAck, root, it => events.Add(it));
            game.MessageBus.AddListener<EventCode, EventData>(EventCode.UpdateCore, root, it => events.Add(it));
            Join();
            Assert.True(RunUntil(() => events.Any(it => it.Code == (byte)EventCode.AssignBody)));
            // The assigned body's id arrives in the TargetId parameter and selects the server body
            // whose start position the acks are checked against.
            int bodyId = (int)events.First(it => it.Code == (byte)EventCode.AssignBody).Parameters[(byte)ParameterKey.TargetId];
            Vec2 start = server.World.Bodies().Single(it => it.Id == bodyId).Position;
            // Cleared so that the later counts only see the acks and core updates for the two
            // moves below.
            events.Clear();

            // half a second of running right, and a step too long for the body's speed
            InGameState.Instance.SendBodyMovement(game, new BodyMovement { SeqNr = 1, RestartSequenceNr = true, PositionChange = new Vec2(2f, 0f), DeltaTime = 0.5f, LastMovementDirection = new Vec2(1f, 0f), LookAt = start + new Vec2(5f, 0f) });
            // The second step asks for 50 up in 0.5 s, far more than the body may move, while x
            // stays at the 2 of the first step.
            InGameState.Instance.SendBodyMovement(game, new BodyMovement { SeqNr = 2, PositionChange = new Vec2(0f, 50f), DeltaTime = 0.5f, LastMovementDirection = new Vec2(0f, 1f), LookAt = start });

            Assert.True(RunUntil(() => events.Count(it => it.Code == (byte)EventCode.InputAck) == 2));
            // Each ack's payload is the byte array in the Buffer parameter, decoded with
            // InputAck.Decode.
            var acks = events.Where(it => it.Code == (byte)EventCode.InputAck).Select(it => InputAck.Decode((byte[])it.Parameters[(byte)ParameterKey.Buffer])).ToList();
            Assert.Equal(new[] { 1, 2 }, acks.Select(it => it.SeqNr));
            Assert.Equal(start + new Vec2(2f, 0f), acks[0].Position);
            // at most speed x time x 1.1
            Assert.Equal(start + new Vec2(2f, World.PlayerMaxSpeed * 0.5f * 1.1f), acks[1].Position);
            // The last core update carries the body's position after both moves, which must equal
            // the clamped second ack.
            var core = CoreUpdate.Decode((byte[])events.Last(it => it.Code == (byte)EventCode.UpdateCore).Parameters[(byte)ParameterKey.Buffer]);
            Assert.Equal(bodyId, core.Id);
            Assert.Equal(acks[1].Position, core.Position);
        }

        [Fact]
        public void AfterTheServerRestartsTheSessionReconnectsIntoTheGame()
        {
            Join();
            Assert.True(RunUntil(() => game.State == GameState.InGame));
            // Kept so the restarted server binds the same port the client reconnects to.
            int port = server.Port;
            // Cleared so the reconnect's own sequence, starting at Disconnected, is compared
            // alone.
            states.Clear();

            server.Dispose();
            Assert.True(RunUntil(() => game.State == GameState.Disconnected));
            Assert.Contains("gameserver.disconnected", messages);
            using (var restarted = GameServer.Start(port))
            {
                // Reconnecting goes through the whole login again after the drop, so it is given
                // 20 s instead of the default 10.
                Assert.True(RunUntil(() => game.State == GameState.InGame, 20), string.Join(", ", states));
                Assert.Equal(new[] { GameState.Disconnected, GameState.WaitForConnect, GameState.ProtocolVersion, GameState.LoginSignup, GameState.ChooseCharacter, GameState.Loading, GameState.InGame }, states);
                Assert.Equal(character.Id, restarted.Peers().Single().Character.Id);
            }
        }

        [Fact]
        public void AnUnknownSessionStaysAtLogin()
        {
            // Set after the constructor, replacing the real session id before Join.
            NewSession.Instance.SessionId = "no-such-session";
            Join();

            Assert.True(RunUntil(() => messages.Any(it => it.StartsWith("popup: "))));
            // Runs 0.3 s more, so the check below shows the state stays at LoginSignup rather than
            // passing through it.
            RunUntil(() => false, 0.3);
            Assert.Equal(GameState.LoginSignup, game.State);
            // the popup carries the server's reason after the (maybe translated) ERROR.WRONG_LOGIN_OR_SIGNUP
            Assert.EndsWith(" (unknown session)", messages.Single());
            // The server keeps the peer but never gives it a character.
            Assert.Null(server.Peers().Single().Character);
        }

        [Fact]
        public void AnotherProtocolVersionEndsDisconnected()
        {
            // The server announces one version above the client's BuildInfo.VERSION.
            server.ProtocolVersion = BuildInfo.VERSION + 1;
            Join();

            Assert.True(RunUntil(() => states.Contains(GameState.Disconnected)));
            // The peer can close a little after the state changes, so frames run until it reports
            // Disconnected.
            RunUntil(() => game.Peer.PeerState == PeerStateValue.Disconnected);
            Assert.Equal(new[] { GameState.WaitForConnect, GameState.ProtocolVersion, GameState.Disconnected }, states);
            Assert.Equal(GameState.Disconnected, game.State);
            Assert.Equal(PeerStateValue.Disconnected, game.Peer.PeerState);
            Assert.Contains(messages, it => it.StartsWith("popup: wrong version"));
            // The failed version check ends the connection before the connected notification is
            // raised.
            Assert.DoesNotContain("gameserver.connected", messages);
        }
    }
}
