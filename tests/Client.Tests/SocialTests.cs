using System;
using System.Collections.Generic;
using System.Linq;
using PrilaRia;
using Server;
using TalGameCommon.Data;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Client.Tests.GameServerTests;

namespace Client.Tests
{
    /// <summary>
    /// In game, social (JOBS.md J29-J35): the world of InGameTests with the in-game HUD as the
    /// start's scene holds it (Player.Scenes.Hud), joined to the game-server stand-in. The world
    /// holds one more player's body ("Dummy") before Alice joins; the tests act for it through the
    /// server's Social.
    /// </summary>
    [Collection("engine")]
    public class SocialTests : IDisposable
    {
        private readonly GameServer server;
        private readonly RestServer rest;
        private readonly Game game;
        private UnityUIChat chat { get { return UnityUIChat.Instance; } }
        private readonly List<string> errors = new List<string>();

        public SocialTests()
        {
            PlayerLoop.Reset();
            Input.ResetAll();
            server = GameServer.Start(0);
            rest = RestServer.Start("http://127.0.0.1:" + FreePort() + "/", "127.0.0.1:" + server.Port);
            var account = Sessions.Open("account-" + Guid.NewGuid().ToString("N"), "alice");
            var character = Sessions.AddCharacter(account.AccountId, "Alice");
            long uniqueId;
            server.World.SpawnPlayer("Dummy", out uniqueId);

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
            root.AddComponent<DataServiceClans>();
            InGameTests.BuildWorld();
            new GameObject("Camera").AddComponent<Camera>().tag = "MainCamera";
            // the HUD as the in-game scene holds it
            UnityEngine.SceneManagement.SceneManager.RegisterBuilder("SocialHud", () => Player.Scenes.Hud(UnityUIWindowManager.Instance.transform));
            UnityEngine.SceneManagement.SceneManager.LoadScene("SocialHud", UnityEngine.SceneManagement.LoadSceneMode.Additive);
            Application.logMessageReceived += OnLog;
            PlayerLoop.Step(1f / 60f);

            NewSession.Instance.SessionId = account.Id;
            NewSession.Instance.ClusterCharacterId = character.Id;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            game.Disconnect();
            server.Dispose();
            rest.Dispose();
            PlayerLoop.Reset();
            Input.ResetAll();
        }

        private void OnLog(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Exception)
            {
                errors.Add(message + "\n" + stackTrace);
            }
        }

        /// <summary>
        /// Joins as the character list does and waits until the own body is controlled.
        /// </summary>
        private void Enter()
        {
            NewSession.Instance.NextConnect("127.0.0.1:" + server.Port, "TalGameRpg");
            Assert.True(RunUntil(() => LocalControlled.Instance.GetBodyState() != null && InputMode.Instance.IsInGameMoveEnabled));
            RunUntil(() => false, 0.2);
        }

        private void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            PlayerLoop.Step(0.02f);
            Input.SetKey(key, false);
            PlayerLoop.Step(0.02f);
        }

        /// <summary>
        /// Opens the chat with Enter, types the line and sends it with Enter.
        /// </summary>
        private void Say(string line)
        {
            Press(KeyCode.Return);
            chat.inputUI.text = line;
            Press(KeyCode.Return);
        }

        private string Tab(ChatMessageType channel)
        {
            chat.chatTabs.Single(it => it.ChannelRead == channel).ChatToggle.isOn = true;
            return chat.ConsoleTextUI.text;
        }

        [Fact]
        public void J29_ChatAndAQuickShoutGoToTheirChannelsAndAWhisperWithoutTextIsNotSent()
        {
            Enter();
            Say("hello world");
            Assert.True(RunUntil(() => chat.ConsoleTextUI.text.Contains("Alice:</color> hello world")), chat.ConsoleTextUI.text);
            // V and 1: the first quick shout, heard on the local channel
            Press(KeyCode.V);
            Press(KeyCode.Alpha1);
            Assert.True(RunUntil(() => chat.ConsoleTextUI.text.Contains("Alice:</color> Hello!")), chat.ConsoleTextUI.text);

            server.Social.Chat(server, "Dummy", ChatMessageType.Local, "/w Alice psst");
            Assert.True(RunUntil(() => Tab(ChatMessageType.WHISPER).Contains("from Dummy:</color> psst")), chat.ConsoleTextUI.text);
            // the mistake (a whisper line without text) is not sent; the next line is, to a player
            // without a connection, and the server says so
            Say("/w \"Dummy\"");
            Say("/w Dummy are you there?");
            Assert.True(RunUntil(() => Tab(ChatMessageType.ANNOUNCEMENT).Contains("Dummy is not online")), chat.ConsoleTextUI.text);
            Assert.Single(Tab(ChatMessageType.ANNOUNCEMENT).Split('\n'));
            Assert.True(errors.Count == 0, string.Join("\n---\n", errors));
        }
    }
}
