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
    /// In game (JOBS.md J20-J24): the first commit's in-game components, built as the world scene
    /// holds them, joined to the game-server stand-in on a loopback port; keys go through the
    /// stand-in Input. The world holds one more player's body ("Dummy") before Alice joins.
    /// </summary>
    [Collection("engine")]
    public class InGameTests : IDisposable
    {
        private readonly GameServer server;
        private readonly RestServer rest;
        private readonly Game game;
        private readonly Body dummy;
        private readonly GameObject cursor;
        private readonly List<GameEvent> gameEvents = new List<GameEvent>();

        public InGameTests()
        {
            PlayerLoop.Reset();
            Input.ResetAll();
            server = GameServer.Start(0);
            rest = RestServer.Start("http://127.0.0.1:" + FreePort() + "/", "127.0.0.1:" + server.Port);
            var account = Sessions.Open("account-" + Guid.NewGuid().ToString("N"), "alice");
            var character = Sessions.AddCharacter(account.AccountId, "Alice");
            long uniqueId;
            dummy = server.World.SpawnPlayer("Dummy", out uniqueId);

            var root = new GameObject("Bootstrap");
            root.AddComponent<ClientConfig>().ServerListUrl = rest.Prefix + "servers";
            root.AddComponent<DataServicePing>();
            root.AddComponent<DataServiceServers>();
            root.AddComponent<GameListener>();
            game = root.AddComponent<Game>();
            root.AddComponent<Session>();
            root.AddComponent<NewSession>();
            root.AddComponent<InvokeManager>();
            root.AddComponent<Loader>().DontLoadAndSpawnMap = true;
            root.AddComponent<GlobalBalancing>();
            root.AddComponent<Items>();
            root.AddComponent<Skills>();
            cursor = BuildWorld();
            UKMessenger.AddListener<GameEvent>("gameevent", root, it => gameEvents.Add(it));
            PlayerLoop.Step(1f / 60f);

            NewSession.Instance.SessionId = account.Id;
            NewSession.Instance.ClusterCharacterId = character.Id;
        }

        public void Dispose()
        {
            game.Disconnect();
            server.Dispose();
            rest.Dispose();
            PlayerLoop.Reset();
            Input.ResetAll();
        }

        /// <summary>
        /// The world and input objects as the scenes hold them; the art is blank placeholders.
        /// Returns the world cursor the input reader aims at.
        /// </summary>
        private static GameObject BuildWorld()
        {
            var body = GameObject.MakePrefab(new GameObject("Body"));
            body.AddComponent<CapsuleCollider>();
            body.AddComponent<NetworkControlled>();
            body.AddComponent<BodyCasting>();
            var state = body.GetComponent<BodyState>();
            state.RotationTransform = new GameObject("Rotation").transform;
            state.RotationTransform.SetParent(body.transform, false);
            state.AimRotationTransform = new GameObject("Aim").transform;
            state.AimRotationTransform.SetParent(state.RotationTransform, false);

            var projectile = GameObject.MakePrefab(new GameObject("projectile_bolt"));
            projectile.AddComponent<NetworkControlledProjectile>();
            var impact = GameObject.MakePrefab(new GameObject("vfx_bolt_impact"));
            impact.AddComponent<DeleteOnTimeout>();

            var world = new GameObject("World");
            world.AddComponent<GameTime>();
            world.AddComponent<BodyManager>().Prefab = body;
            world.AddComponent<GameEventManager>();
            world.AddComponent<StaticManager>();
            world.AddComponent<InGamePrefabDb>().Prefabs = new List<GameObject> { projectile, impact };
            world.AddComponent<ProjectileManager>().FallbackPrefab = "projectile_bolt";
            world.AddComponent<VfxManager>().FallbackEffectPrefab = "vfx_bolt_impact";

            var local = new GameObject("LocalPlayer");
            var controlled = local.AddComponent<LocalControlledManager>().GetComponent<LocalControlled>();
            controlled.ServerPositionMarker = new GameObject("ServerPosition").transform;
            controlled.LocalPositionMarker = new GameObject("LocalPosition").transform;
            var cursor = new GameObject("Cursor");
            local.GetComponent<InputReader>().Cursor = cursor;

            var input = new GameObject("Input");
            input.AddComponent<InputConfigReader>();
            input.AddComponent<InputMode>().GetComponent<SetMouseCursor>().Cursors = new List<SetMouseCursor.CursorInfo>();
            return cursor;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs frames until condition holds, each as long as the real time it took.
        /// </summary>
        private static bool RunUntil(Func<bool> condition, double seconds = 10)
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

        /// <summary>
        /// Joins as the character list does and waits until the own body is controlled.
        /// </summary>
        private BodyState Enter()
        {
            NewSession.Instance.NextConnect("127.0.0.1:" + server.Port, "TalGameRpg");
            Assert.True(RunUntil(() => LocalControlled.Instance.GetBodyState() != null && InputMode.Instance.IsInGameMoveEnabled));
            return LocalControlled.Instance.GetBodyState();
        }

        private Body ServerBody()
        {
            return server.World.Bodies().Single(it => it.Id == LocalControlledManager.Instance.GetMainControlledEntityId());
        }

        [Fact]
        public void J20_RightKeyMovesTheBodyAndTheServerFollows()
        {
            var own = Enter();
            Vec2 start = ServerBody().Position;
            cursor.transform.position = own.transform.position + new Vector3(5f, 0f, 0f);

            Input.SetKey(KeyCode.D, true);
            RunUntil(() => false, 1.0);
            Input.SetKey(KeyCode.D, false);
            RunUntil(() => false, 0.5);

            Vec2 moved = ServerBody().Position - start;
            // about a second at the body's speed, along x only
            Assert.InRange(moved.X, 3f, 7.5f);
            Assert.Equal(0f, moved.Y, 2);
            Assert.Equal(InGameUnits.UnityToInGame(own.transform.position).X, ServerBody().Position.X, 1);
            Assert.True(LocalControlled.Instance.Error.Count > 0);
        }

        [Fact]
        public void J21_SkillKeysCastBoltAndToggleMend()
        {
            var own = Enter();
            var casting = own.GetComponent<BodyCasting>();
            cursor.transform.position = own.transform.position + new Vector3(4f, 0f, 0f);

            // slot 0 (Bolt) casts at once on the key: the server starts the cast, then finishes it
            Input.SetKey(KeyCode.Mouse0, true);
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.StartCasting)));
            Input.SetKey(KeyCode.Mouse0, false);
            Assert.True(casting.IsCastAnimationRunning);
            Assert.True(LocalControlled.Instance.GetComponent<InputReader>().IsCastingAMovementBlockingSkill);
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.CastingFinished)));
            Assert.False(LocalControlled.Instance.GetComponent<InputReader>().IsCastingAMovementBlockingSkill);
            Assert.True(own.IsSkillNrOnCooldown(0, (float)game.GameTimeLocalExtrapolated));
            Assert.Equal(90f, ServerBody().Energy.ValueAbsolute);

            // slot 1 (Mend) is a channel: Q switches it on (it heals), Q again switches it off
            Input.SetKey(KeyCode.Q, true);
            Assert.True(RunUntil(() => LocalControlled.Instance.isToggled[1]));
            Input.SetKey(KeyCode.Q, false);
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.Heal && it.EntityId == own.GetComponent<EntityInfo>().EntityId)));
            Input.SetKey(KeyCode.Q, true);
            Assert.True(RunUntil(() => !LocalControlled.Instance.isToggled[1]));
            Assert.False(ServerBody().SkillBelt.Skills[1].IsToggled);
        }

        [Fact]
        public void ASecondSkillIsRefusedWhileACastRunsAndCancelStopsTheCast()
        {
            Enter();
            Input.SetKey(KeyCode.Mouse0, true);
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.StartCasting)));
            Input.SetKey(KeyCode.Mouse0, false);
            // Mend does not cancel casts: its key is ignored while Bolt is cast
            Input.SetKey(KeyCode.Q, true);
            RunUntil(() => false, 0.1);
            Input.SetKey(KeyCode.Q, false);
            Input.SetKey(KeyCode.Mouse1, true);
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.CastCancel)));
            RunUntil(() => false, 0.8);

            Assert.DoesNotContain(gameEvents, it => it.Type == GameEvent.GameEventType.CastingFinished);
            Assert.False(ServerBody().SkillBelt.Skills[1].IsToggled);
            Assert.False(LocalControlled.Instance.GetBodyState().GetComponent<BodyCasting>().IsCastAnimationRunning);
            Assert.Null(ProjectileManager.Instance.GetComponentInChildren<ProjectileState>());
        }
    }
}
