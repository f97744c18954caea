using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Player;
using Server;
using TalGame.Common;
using TalGame.Common.Api;
using TalGameCommon.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Client.Tests.GameServerTests;

namespace Client.Tests
{
    /// <summary>
    /// Developer and support tools: stubs/Player's scenes against both halves of
    /// the server stand-in, driven through the player's console lines (keys, typing, clicks) as a
    /// user would; the bot is started as BotCheck does with -bot.
    /// </summary>
    [Collection("engine")]
    public class DevToolTests : StartFixture
    {
        private const string Key = "dev-tools-test";

        public DevToolTests()
        {
            rest.State.AddRegistrationKey(Key);
            Player.Program.PointAt(rest.Prefix);
        }

        /// <summary>
        /// Boots the start and joins the game as "tester" with the character Hero; returns the
        /// body on the server.
        /// </summary>
        private Body EnterGame()
        {
            StartTests.BootAndJoin(rest, "tester", "Hero");
            return server.World.Bodies().Single(it => it.Name == "Hero");
        }

        /// <summary>
        /// Gives the lines to the player's console and runs until it has carried them out.
        /// </summary>
        private static void Enter(params string[] lines)
        {
            foreach (var line in lines)
            {
                Terminal.Lines.Enqueue(line);
            }
            Assert.True(RunUntil(() => Terminal.Lines.IsEmpty));
            RunUntil(() => false, 0.3);
        }

        private static string ConsoleOutput
        {
            get { return UnityUICommandConsole.Instance.CommandOutput.text; }
        }

        /// <summary>
        /// Shift+CONSOLE opens the console; a command goes to the server, which runs it and sends
        /// back its output.
        /// </summary>
        [Fact]
        public void ConsoleRunsACommandOnTheServerAndShowsItsOutput()
        {
            var hero = EnterGame();
            Enter("key LeftShift+F12", "enter CommandInput teleport 40 50");

            Assert.True(RunUntil(() => ConsoleOutput.Contains("teleported to 40 50")));
            Assert.Equal("> teleport 40 50\nteleported to 40 50\n", ConsoleOutput);
            Assert.Equal(40f, hero.Position.X);
            Assert.Equal(50f, hero.Position.Y);
        }

        /// <summary>
        /// "." repeats the last command (empty before any command, which the server refuses), "c"
        /// clears the output, "_x" clears it and sends x.
        /// </summary>
        [Fact]
        public void ConsoleRepeatsClearsAndClearsBeforeSending()
        {
            var hero = EnterGame();
            Enter("key LeftShift+F12", "enter CommandInput .");
            Assert.True(RunUntil(() => ConsoleOutput.Contains("failed horribly")));
            Assert.Equal(">\nempty command\ncommand  failed horribly\n", ConsoleOutput);

            Enter("enter CommandInput admin_speed 8");
            Assert.True(RunUntil(() => ConsoleOutput.EndsWith("speed 8\n")));
            Enter("enter CommandInput c");
            Assert.Equal("", ConsoleOutput);
            Enter("enter CommandInput _cmd spec_on", "enter CommandInput .");
            Assert.True(RunUntil(() => ConsoleOutput.Split('\n').Length == 5));
            Assert.Equal("> cmd spec_on\nspectator on\n> cmd spec_on\nspectator on\n", ConsoleOutput);
            Assert.Equal(8f, hero.CurrentMaxSpeed);
            Assert.True(hero.IsSpectator);
        }

        /// <summary>
        /// OPEN_DATA_ADMIN shows the browser; the search page roots it at an entity, and it lists
        /// the server's data there, fetches the values and writes one back.
        /// </summary>
        [Fact]
        public void DataAdminBrowsesTheServersDataAndSetsAValue()
        {
            var hero = EnterGame();
            Enter("key F9", "click SearchTab", "type InputId " + hero.Id, "click Entity", "click BrowserTab");
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityUITreeNode>().Length > 10));
            Enter("click GetAll");

            var name = UnityEngine.Object.FindObjectsOfType<UnityUITreeNode>().Single(it => it.Name.text == "Name");
            Assert.Equal("/EntityWorld/Entities/Entity{" + hero.Id + "}/Name", name.Path);
            Assert.True(RunUntil(() => name.Value.text == "Hero"));
            name.Value.text = "Neo";
            name.SetValue.onClick.Invoke();
            Assert.True(RunUntil(() => hero.Name == "Neo"));
        }

        /// <summary>
        /// TOGGLE_DEVTOOLS shows the registered toggles and commands; a command goes to the server,
        /// a toggle changes the client. TOGGLE_PING shows the performance line; the events are
        /// counted by their code. Alt+3 hides what is labelled debug, Alt+2 the HUD and Alt+1 the
        /// in-game interface.
        /// </summary>
        [Fact]
        public void DevToolsRunServerCommandsAndLocalToggles()
        {
            var hero = EnterGame();
            // an object a scene ties to a toggle of its own
            var marker = new GameObject("Marker");
            var enabler = new GameObject("MarkerToggle").AddComponent<DevToolsToggleEnabler>();
            enabler.ToggleName = "marker";
            enabler.GameObjects = new System.Collections.Generic.List<GameObject> { marker };
            Enter("key F6");
            var rows = GameObject.Find("DevToolsPanel").GetComponentsInChildren<Text>();
            // the first commands: skip tutorial and debug collision
            Enter("click DevCommand#1", "click DevCommand#2");
            Assert.True(RunUntil(() => server.PeersInGame().Single().Character.HasPlayedTutorial));
            Assert.True(RunUntil(() => ConsoleOutput.Contains("> debug collision\ndebug collision on\n")));

            rows.Single(it => it.text == "spectator on").GetComponentInParent<Button>().onClick.Invoke();
            Assert.True(RunUntil(() => hero.IsSpectator && LocalControlled.Instance.GetBodyState().IsSpectator));
            rows.Single(it => it.text == "debug").GetComponentInParent<Toggle>().isOn = false;
            Assert.False(UKDebug.IsDebugVisible);
            Assert.False(marker.activeSelf);
            rows.Single(it => it.text == "marker").GetComponentInParent<Toggle>().isOn = true;
            Assert.True(marker.activeSelf);

            Enter("key F11");
            Assert.True(RunUntil(() => GameObject.Find("StatsText") != null && GameObject.Find("StatsText").GetComponent<Text>().text.Contains(" fps | ")));
            Assert.Contains(PrilaRia.Game.Instance.TrafficStatistics.EnumPacketStats(), it => (EventCode)it.a == EventCode.UpdateBody);
            Enter("key LeftAlt+Alpha3");
            Assert.Null(GameObject.Find("StatsText"));
            // the first toggle, "show ui", off hides the in-game interface's root, but not the
            // panel: on again shows it (the hidden root is no longer found by name)
            var ui = GameObject.Find("UnityUI");
            Enter("click DevToggle#1");
            Assert.False(ui.activeSelf);
            Enter("click DevToggle#1");
            Assert.True(ui.activeSelf);
            // Alt+2 hides and shows the HUD, Alt+1 the in-game interface
            var hud = UnityUIGameInterface.Instance.gameObject;
            Enter("key LeftAlt+Alpha2");
            Assert.False(hud.activeSelf);
            Enter("key LeftAlt+Alpha2", "key LeftAlt+Alpha1");
            Assert.True(hud.activeSelf);
            Assert.False(ui.activeSelf);
            Enter("key LeftAlt+Alpha1");
            Assert.True(ui.activeSelf);
            // the main camera's fog of war (flipped) and shadow pass
            rows = GameObject.Find("DevToolsPanel").GetComponentsInChildren<Text>();
            rows.Single(it => it.text == "y flip").GetComponentInParent<Toggle>().isOn = true;
            rows.Single(it => it.text == "fow").GetComponentInParent<Toggle>().isOn = false;
            rows.Single(it => it.text == "shadows").GetComponentInParent<Toggle>().isOn = false;
            Assert.True(Camera.main.GetComponent<FOWEffect>().YFlip);
            Assert.False(Camera.main.GetComponent<FOWEffect>().enabled);
            Assert.False(Camera.main.GetComponent<ShadowCameraPostPro>().enabled);
        }

        /// <summary>
        /// With Shift, OPEN_DATA_ADMIN opens the browser at the entity under the mouse.
        /// </summary>
        [Fact]
        public void ShiftDataAdminOpensTheEntityUnderTheMouse()
        {
            EnterGame();
            var player = LocalControlled.Instance.transform.position;
            var tent = EntityInfo.Instances.OrderByDescending(it => Vector3.Distance(it.transform.position, player)).First();
            // the pointer kept on it while the view settles, then Shift+F9
            Enter("point " + tent.name);
            Assert.True(RunUntil(() => RaycastToEntity.Instance.UnfilteredNearestEntityInfo == tent));
            Enter("key LeftShift+F9");
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<UnityUITreeRoot>().Path == "/EntityWorld/Entities/Entity{" + tent.EntityId + "}"));
            // the static's tree: its asset, and its position opens to its parts and closes again
            Func<string[]> rows = () => UnityEngine.Object.FindObjectsOfType<UnityUITreeNode>().Select(it => it.Name.text).ToArray();
            Assert.True(RunUntil(() => rows().Contains("Asset")));
            Enter("click GetAll");
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityUITreeNode>().Single(it => it.Name.text == "Asset").Value.text == "siege_tent"));
            int shown = rows().Length;
            Enter("click ToggleChilds#3");
            Assert.True(RunUntil(() => rows().Contains("X")));
            Enter("click ToggleChilds#3");
            Assert.True(RunUntil(() => rows().Length == shown));
        }

        /// <summary>
        /// BUG_REPORT takes a screenshot and opens the form; Send posts the message with the
        /// screenshot, the gzipped log and the session to the feedback service.
        /// </summary>
        [Fact]
        public void BugReportPostsScreenshotLogAndSession()
        {
            // a home of its own, where the engine writes the log of this run
            var home = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", Application.persistentDataPath);
            try
            {
                EnterGame();
                Assert.Equal("Press <color=#55AEDA>[F3]</color> to report a bug", GameObject.Find("BugReportHint").GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
                Enter("key F3", "type Message The bolt misses", "type EMail tester@example.com", "click Send");
                Assert.True(RunUntil(() => rest.State.ReceivedFeedbacks().Count == 1));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
            }

            var feedback = rest.State.ReceivedFeedbacks()[0];
            Assert.Equal(NewSession.Instance.SessionId, feedback.SessionId);
            Assert.Equal("The bolt misses", feedback.Fields["subject"]);
            Assert.Equal("tester@example.com", feedback.Fields["email"]);
            Assert.Contains("account name: tester", feedback.Fields["body"]);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, feedback.Files["screenshot"].Take(4));
            using (var gzip = new GZipStream(new MemoryStream(feedback.Files["log"]), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                Assert.Contains("login via username tester", reader.ReadToEnd());
            }
            Assert.True(RunUntil(() => UnityUIPopup.Instance.gameObject.activeInHierarchy));
        }

        /// <summary>
        /// The first quit is held back for the score popup (tracked once); a chosen score is
        /// tracked and the client quits.
        /// </summary>
        [Fact]
        public void QuitAsksForTheNetPromoterScoreAndTracksIt()
        {
            // the tracking object of the first scene, which wakes with its fields set
            var trackingGo = new GameObject("Tracking");
            trackingGo.SetActive(false);
            DevToolScenes.Tracking(trackingGo.AddComponent<Tracking>());
            trackingGo.SetActive(true);
            var popup = new GameObject("NetPromoterScore").AddComponent<NetPromoterScorePopup>();
            popup.Canvas = new GameObject("Canvas");
            popup.Canvas.SetActive(false);
            var score = new GameObject("Score7").AddComponent<Toggle>();
            score.transform.SetParent(popup.transform, false);
            var label = new GameObject("Label").AddComponent<Text>();
            label.text = "7";
            label.transform.SetParent(score.transform, false);
            RunUntil(() => false, 0.2);

            Application.Quit();
            Assert.True(popup.Canvas.activeSelf);
            Assert.False(Application.QuitRequested);
            score.isOn = true;
            popup.SendAndQuit();
            Assert.True(RunUntil(() => Application.QuitRequested));
            Assert.True(RunUntil(() => rest.State.ReceivedTrackingCalls().Any(it => it.Values["url"].EndsWith("/net_promoter_score/7"))));
            Assert.Single(rest.State.ReceivedTrackingCalls(), it => it.Values["url"].EndsWith("/net_promoter_score/displayed"));
        }

        /// <summary>
        /// Starts the bot as BotCheck does with -bot, with an account of its own (the key, user and
        /// password its command line would give), and runs until its body is in the world.
        /// </summary>
        private Bot StartBot()
        {
            Scenes.Register();
            var check = new GameObject("BotCheck").AddComponent<BotCheck>();
            check.IgnoreBotCmdFlag = true;
            check.SceneBot = DevToolScenes.SceneBot;
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<Bot>() != null));
            var bot = UnityEngine.Object.FindObjectOfType<Bot>();
            bot.Key = Key;
            bot.Username = "robot";
            bot.Password = "secret1";
            Assert.True(RunUntil(() => server.PeersInGame().Count == 1 && LocalControlled.Instance != null && LocalControlled.Instance.GetBodyState() != null, 60));
            return bot;
        }

        /// <summary>
        /// The bot signs up and logs in, creates its character on the cluster, joins the server
        /// headless (the map is not spawned) and plays: its body moves.
        /// </summary>
        [Fact]
        public void BotSignsUpCreatesACharacterAndPlaysHeadless()
        {
            var exceptions = new System.Collections.Generic.List<string>();
            Application.LogCallback onLog = (text, stackTrace, type) => { if (type == LogType.Exception) exceptions.Add(text + "\n" + stackTrace); };
            Application.logMessageReceived += onLog;
            var bot = StartBot();
            Assert.NotNull(rest.State.FindAccount("robot"));
            var body = server.World.Bodies().Single();
            Assert.Equal(bot.CharName, body.Name);
            Assert.StartsWith("bot", body.Name);
            Assert.True(ClientConfig.Instance.IsHeadless);
            Assert.False(UnityEngine.Object.FindObjectOfType<MapSpawner>().enabled);

            var start = body.Position;
            Assert.True(RunUntil(() => body.Position.DistTo(start) > 1f));
            Application.logMessageReceived -= onLog;
            // the in-game interface its loader loads finds what it needs
            Assert.True(exceptions.Count == 0, string.Join("\n---\n", exceptions));
        }

        /// <summary>
        /// "!bots ..." chat lines of another player switch casting and using on and off and run
        /// admin commands; other lines are not commands.
        /// </summary>
        [Fact]
        public void BotTakesBotsChatCommands()
        {
            var bot = StartBot();
            var peer = server.PeersInGame().Single();
            long uniqueId;
            server.World.SpawnPlayer("Dummy", out uniqueId);
            Action<string> say = text => Assert.Null(server.Social.Chat(server, "Dummy", ChatMessageType.Global, text));

            say("cast on");
            say("!bots use on");
            Assert.True(RunUntil(() => bot.DoUse));
            Assert.False(bot.DoCast);
            say("!bots cast on");
            Assert.True(RunUntil(() => bot.DoCast));
            // casting, it starts its skills on the server
            Assert.True(RunUntil(() => peer.Body.Energy.ValueAbsolute < 100f));
            say("!bots cast off");
            Assert.True(RunUntil(() => !bot.DoCast));
            // the bot is put there (and may walk on at once)
            say("!bots adm teleport 20 30");
            Assert.True(RunUntil(() => Math.Abs(peer.Body.Position.X - 20f) < 2f && Math.Abs(peer.Body.Position.Y - 30f) < 2f));
        }
    }
}
