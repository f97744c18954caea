/*
 * Builds the in-game client by hand (world managers, local player, windows, input), bootstraps it
 * against a game server and a REST server on loopback ports, then drives events from the server
 * side and steps the player loop until the client reacts. Each test gets a fresh fixture: the
 * constructor starts both servers, opens a session with one character, spawns a second body,
 * builds the scene and records chosen messenger notifications; Dispose tears everything down.
 * Enter must run before anything that needs the own body. The second class works on the start's
 * scene through StartFixture, checking the HUD parts as that scene wires them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrilaRia;
using Server;
using TalGame.Common.Api;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using TalGameCommon.Data.Scripting;
using TalGameCommon.Data.Statistics;
using TalGameCommon.Structures;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Client.Tests.GameServerTests;

namespace Client.Tests
{
    /// <summary>
    /// In game: the first commit's components for the map markers, calls, event
    /// schedule and storm, server popups and commands, AFK, the exit menu and the lobby, built as
    /// the scenes hold them and joined to the game-server stand-in on a loopback port, whose
    /// WorldEvents send what these jobs react to. The world holds one more player's body ("Dummy").
    /// The zergs, opportunities and statistics run in the start's scenes (WorldEventStartTests).
    /// </summary>
    [Collection("engine")]
    public class WorldEventTests : IDisposable
    {
        /// <summary>
        /// Each test gets a new server, world and session.
        /// </summary>
        private readonly GameServer server;
        private readonly RestServer rest;
        private readonly Game game;
        private readonly Body dummy;
        private readonly GameObject root;
        private readonly GameObject cursor;
        /// <summary>
        /// The messenger notifications seen so far, in arrival order, each written as "key:
        /// payload" or as the bare key.
        /// </summary>
        private readonly List<string> messages = new List<string>();

        public WorldEventTests()
        {
            PlayerLoop.Reset();
            Input.ResetAll();
            // Every connection below uses the port read back from server.Port.
            server = GameServer.Start(0);
            // The REST server listens on a free local port and hands out the game server's
            // address.
            rest = RestServer.Start("http://127.0.0.1:" + FreePort() + "/", "127.0.0.1:" + server.Port);
            // A fresh account id per test keeps sessions from different tests apart.
            var account = Sessions.Open("account-" + Guid.NewGuid().ToString("N"), "alice");
            var character = Sessions.AddCharacter(account.AccountId, "Alice");
            long uniqueId;
            // The other player's body: it is the target to call, and its id is tracked in the
            // marker test.
            dummy = server.World.SpawnPlayer("Dummy", out uniqueId);

            // Bootstrap gives back the root object and the client's Game, which Dispose
            // disconnects.
            root = Bootstrap(rest, out game);
            cursor = BuildWorld();
            foreach (var key in new[] { "popup.show", "audio.play_music" })
            {
                // Each handler records the key it was registered for.
                string name = key;
                // The listeners are tied to root.
                UKMessenger.AddListener<string>(name, root, it => messages.Add(name + ": " + it));
            }
            UKMessenger.AddListener("gameserver.disconnected", root, () => messages.Add("gameserver.disconnected"));
            // One frame lets the built components start.
            PlayerLoop.Step(1f / 60f);

            // Set after bootstrap so Enter's connect uses this account and character.
            NewSession.Instance.SessionId = account.Id;
            NewSession.Instance.ClusterCharacterId = character.Id;
        }

        public void Dispose()
        {
            // The client disconnects before the servers stop; the loop and input are reset last
            // for the next test.
            game.Disconnect();
            server.Dispose();
            rest.Dispose();
            PlayerLoop.Reset();
            Input.ResetAll();
        }

        /// <summary>
        /// The world, input and window objects as the scenes hold them; the art is blank.
        /// Returns the world cursor (which RaycastToEntity sits on).
        /// </summary>
        private static GameObject BuildWorld()
        {
            // The body prefab that BodyManager clones for each body in the world.
            var body = GameObject.MakePrefab(new GameObject("Body"));
            body.AddComponent<CapsuleCollider>();
            body.AddComponent<NetworkControlled>();
            var toAnimation = body.AddComponent<BodyStateToAnimation>();
            toAnimation.AnimationInfoDb = new GameObject("Animations").AddComponent<AssetAnimationInfoDb>();
            // Animation treats the world's top player speed as normal speed.
            toAnimation.NormalSpeed = World.PlayerMaxSpeed;
            // The lines below rely on BodyState already being on the body once the components
            // above are added.
            var state = body.GetComponent<BodyState>();
            // Aim sits under Rotation, which sits under the body.
            state.RotationTransform = new GameObject("Rotation").transform;
            state.RotationTransform.SetParent(body.transform, false);
            state.AimRotationTransform = new GameObject("Aim").transform;
            state.AimRotationTransform.SetParent(state.RotationTransform, false);

            var world = new GameObject("World");
            world.AddComponent<GameTime>();
            world.AddComponent<BodyManager>().Prefab = body;
            world.AddComponent<GameEventManager>();
            world.AddComponent<ZergManager>();
            world.AddComponent<EventScheduleManager>();
            world.AddComponent<DataServiceDataStore>();
            world.AddComponent<DataServiceClientCalling>();
            // A 0.2 s storm timeout and a 0.5 s AFK time keep the waits in these tests short; the
            // AFK test idles 1.2 s, past that time.
            world.AddComponent<SandStorm>().Timeout = 0.2f;
            world.AddComponent<AfkManager>().AfkDisconnectTime = 0.5f;
            world.AddComponent<PositionTrackerManager>();
            world.AddComponent<DataServiceBodyUpdates>();

            var local = new GameObject("LocalPlayer");
            // The lines below rely on LocalControlled coming with the manager; its two markers are
            // set so it can show server and local positions.
            var controlled = local.AddComponent<LocalControlledManager>().GetComponent<LocalControlled>();
            controlled.ServerPositionMarker = new GameObject("ServerPosition").transform;
            controlled.LocalPositionMarker = new GameObject("LocalPosition").transform;
            var cursor = new GameObject("Cursor");
            // The cursor object is the input's aim point; the call test moves it onto the target's
            // body.
            local.GetComponent<InputReader>().Cursor = cursor;
            cursor.AddComponent<RaycastToEntity>();

            BuildWindows();

            var input = new GameObject("Input");
            input.AddComponent<InputConfigReader>();
            input.AddComponent<GlobalHotkeys>();
            // An empty cursor list is set before the first frame runs.
            input.AddComponent<InputMode>().GetComponent<SetMouseCursor>().Cursors = new List<SetMouseCursor.CursorInfo>();
            return cursor;
        }

        /// <summary>
        /// The window manager with the default window (with its tab container) and the contents
        /// these jobs open, and the options popup with its button template.
        /// </summary>
        private static void BuildWindows()
        {
            // The window prefab the window manager clones for every window it opens.
            var window = GameObject.MakePrefab(new GameObject("WindowDefault", typeof(RectTransform)));
            var win = window.AddComponent<UnityUIWindow>();
            win.Properties = window.AddComponent<UnityUIProperties>();
            window.AddComponent<Resizeable>();
            win.Title = window.AddComponent<TextMeshProUGUI>();
            win.WindowRect = window.GetComponent<RectTransform>();
            foreach (var part in new[] { "Content", "HelpRect" })
            {
                var rect = new GameObject(part, typeof(RectTransform)).GetComponent<RectTransform>();
                rect.SetParent(window.transform, false);
                // Content and HelpRect are set by the field of that exact name, so a renamed field
                // makes GetField return null and the call throw.
                typeof(UnityUIWindow).GetField(part).SetValue(win, rect);
            }
            var tabs = new GameObject("Tabs", typeof(RectTransform)).AddComponent<UnityUITabContainer>();
            tabs.transform.SetParent(window.transform, false);
            tabs.TabBar = new GameObject("TabBar", typeof(RectTransform)).transform;
            tabs.TabBar.SetParent(tabs.transform, false);
            tabs.TabContainer = new GameObject("TabContent", typeof(RectTransform)).transform;
            tabs.TabContainer.SetParent(tabs.transform, false);
            tabs.Group = tabs.gameObject.AddComponent<ToggleGroup>();
            // The tab prefab is cloned once per tab; its label and toggle must be on it.
            var tab = GameObject.MakePrefab(new GameObject("Tab", typeof(RectTransform)));
            var tabScript = tab.AddComponent<UnityUITab>();
            tabScript.Label = tab.AddComponent<TextMeshProUGUI>();
            tabScript.CheckButton = tab.AddComponent<Toggle>();
            tabs.TabTemplate = tab;
            win.Tabs = tabs;

            var schedule = Content("EventSchedule");
            schedule.AddComponent<UnityUIEventSchedule>();
            var exit = Content("ExitMenuSettings");
            var exitMenu = exit.AddComponent<UnityUIExitMenuSettings>();
            exitMenu.Controls = exit.AddComponent<Button>();
            exitMenu.Audio = new GameObject("Audio").AddComponent<Button>();
            exitMenu.Quit = new GameObject("Quit").AddComponent<Button>();

            var ui = new GameObject("IngameCanvas", typeof(RectTransform));
            // The window and the two contents it lists are the only templates, and so the only
            // windows these tests can open.
            ui.AddComponent<UnityUITemplates>().Templates = new List<GameObject> { window, schedule, exit };
            ui.AddComponent<UnityUISprites>().Sprites = new List<Sprite>();
            var manager = ui.AddComponent<UnityUIWindowManager>();
            manager.WindowContainer = ui.transform;
            manager.Scaler = ui.AddComponent<CanvasScaler>();
            // The exit menu manager sits on the same canvas as the window manager it opens windows
            // through.
            ui.AddComponent<ExitMenuWindowManager>();
            ui.AddComponent<ItemContainerManager>();
            ui.AddComponent<UnityUIItemContainerWindowManager>();

            var popup = new GameObject("PopupOptions", typeof(RectTransform));
            popup.transform.SetParent(ui.transform, false);
            var options = popup.AddComponent<UnityUIPopupOptions>();
            options.Textbox = popup.AddComponent<TextMeshProUGUI>();
            options.Title = new GameObject("Title").AddComponent<TextMeshProUGUI>();
            options.AreaButtons = new GameObject("Buttons", typeof(RectTransform));
            options.AreaButtons.transform.SetParent(popup.transform, false);
            // The popup clones this button once per option; each clone's text shows the option.
            var button = GameObject.MakePrefab(new GameObject("Option", typeof(RectTransform)));
            button.AddComponent<Button>();
            button.AddComponent<TextMeshProUGUI>();
            options.ButtonTemplate = button;
        }

        private static GameObject Content(string name)
        {
            // Every content is a prefab with the properties component the window reads.
            var content = GameObject.MakePrefab(new GameObject(name, typeof(RectTransform)));
            content.AddComponent<UnityUIProperties>();
            return content;
        }

        /// <summary>
        /// Joins as the character list does and waits until the own body is controlled.
        /// </summary>
        private BodyState Enter()
        {
            // Connects to this test's server the way picking a character would.
            NewSession.Instance.NextConnect("127.0.0.1:" + server.Port, "TalGameRpg");
            // Waits until the own body exists and in-game movement is on.
            Assert.True(RunUntil(() => LocalControlled.Instance.GetBodyState() != null && InputMode.Instance.IsInGameMoveEnabled));
            // A condition that never holds makes RunUntil run the loop for the full 0.2 s, so
            // messages sent right after entering arrive first.
            RunUntil(() => false, 0.2);
            return LocalControlled.Instance.GetBodyState();
        }

        private static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            // Held and released for 0.05 s each, so keys read on any frame in that span are seen.
            RunUntil(() => false, 0.05);
            Input.SetKey(key, false);
            RunUntil(() => false, 0.05);
        }

        /// <summary>
        /// The fog of war as the interface feeds it: the map's bounds and the player's body.
        /// </summary>
        private static UnityUIFoW FogOfWar(Transform player)
        {
            var go = new GameObject("FoW");
            // Inactive while wired, so the fog first runs with its data and images set.
            go.SetActive(false);
            var fow = go.AddComponent<UnityUIFoW>();
            fow.Global = go.AddComponent<UnityUIDataGlobal>();
            fow.Player = go.AddComponent<UnityUIDataCharacter>();
            // The player may be null, as for a session whose map is built before the body exists.
            fow.Player.InGameCharacterTransform = player;
            fow.FoWMinimapImage = go.AddComponent<RawImage>();
            fow.FoWWorldmapImage = new GameObject("WorldmapFoW").AddComponent<RawImage>();
            go.SetActive(true);
            return fow;
        }

        [Fact]
        public void TheExploredAreaIsSavedPerCharacterAndComesBack()
        {
            var own = Enter();
            // The explored area is stored under this per-character key.
            string key = NewSession.Instance.UniqueServerCharacterId();
            Assert.StartsWith("sc_TalGameRpg_", key);
            Vector3 here = own.transform.position;
            Rect bounds = InGameUnits.InGameToUnity(server.World.Map.Bounds);

            var fow = FogOfWar(own.transform);
            // The player's spot must come to report true while the map's corner stays false.
            Assert.True(RunUntil(() => fow.HasFogByPosition(here.x, here.z)));
            Assert.False(fow.HasFogByPosition(bounds.xMin, bounds.yMin));
            // Destroyed before the next map is built, so that map can only know the area from
            // storage.
            UnityEngine.Object.Destroy(fow.gameObject);

            // the next session's map starts from the saved area, the player elsewhere
            var again = FogOfWar(null);
            RunUntil(() => false, 0.1);
            Assert.True(again.HasFogByPosition(here.x, here.z));
            Assert.False(again.HasFogByPosition(bounds.xMin, bounds.yMin));
            UnityEngine.Object.Destroy(again.gameObject);

            // an area saved on a smaller map grows to this one
            Storage.Instance.SaveBinary(key, Data.Serialize(new bool[4]));
            var grown = FogOfWar(own.transform);
            Assert.True(RunUntil(() => grown.HasFogByPosition(here.x, here.z)));
        }

        [Fact]
        public void CallTargetMarksTheCalledEntityForEveryone()
        {
            Enter();
            // The client's copy of the dummy's body, found by the server's entity id.
            var target = BodyManager.Instance.FindByEntityId(dummy.Id).BodyState;
            cursor.transform.position = target.transform.position;
            // entering the game cleared the calls: nobody is called yet
            Assert.False(DataServiceClientCalling.Instance.IsCalled(dummy.Id));

            Press(KeyCode.T);

            // Pressing T with the cursor on the dummy must mark it as called; the own body stays
            // uncalled.
            Assert.True(RunUntil(() => DataServiceClientCalling.Instance.IsCalled(dummy.Id)));
            Assert.False(DataServiceClientCalling.Instance.IsCalled(LocalControlledManager.Instance.GetMainControlledEntityId()));
        }

        [Fact]
        public void MarkersAndPingsReachTheMarkerHud()
        {
            var hud = new GameObject("MarkerHUD").AddComponent<UnityUIMarkerHUD>();
            // Only markers with this image are counted, so the tree marker with id 2 never shows.
            hud.ValidMarkerImage = "icon-map-camp";
            hud.Player = hud.gameObject.AddComponent<UnityUIDataCharacter>();
            var pings = new List<Vector3>();
            // Ping positions are collected as they arrive, already in Unity units.
            UKMessenger.AddListener<Vector3, float>("map.ping", root, (position, duration) => pings.Add(position));
            // Entered after the HUD and listener exist, so neither misses an event.
            Enter();

            server.Events.CreateMarker(new MapMarker { Id = 1, Position = new Vec2(10f, 20f), Image = "icon-map-camp", Text = "Camp" });
            server.Events.CreateMarker(new MapMarker { Id = 2, Position = new Vec2(30f, 40f), Image = "icon-map-tree" });
            server.Events.Ping(new Vec2(50f, 60f), 2f);
            Assert.True(RunUntil(() => hud.MarkerCount == 1 && pings.Count == 1));
            Assert.Equal(new[] { new Vec2(10f, 20f) }, hud.EnumMarkerPositions());
            // The ping arrives converted from game units to Unity units.
            Assert.Equal(InGameUnits.InGameToUnity(new Vec2(50f, 60f)), pings[0]);

            server.Events.UpdateMarker(new MapMarker { Id = 1, Position = new Vec2(11f, 21f), Image = "icon-map-camp" });
            // An update with the same id moves the marker and does not add one.
            Assert.True(RunUntil(() => hud.EnumMarkerPositions().First() == new Vec2(11f, 21f)));
            server.Events.DestroyMarker(1);
            Assert.True(RunUntil(() => hud.MarkerCount == 0));

            // a party member's position becomes a party marker
            hud.ValidMarkerImage = "icon-minimap-party";
            // With the party image now valid, the dummy's tracked position shows as a party
            // marker.
            server.Events.TrackPosition(dummy.Id, new Vec2(70f, 80f), 5, 0);
            Assert.True(RunUntil(() => hud.MarkerCount == 1));
            Assert.Equal(new Vec2(70f, 80f), hud.EnumMarkerPositions().Single());
        }

        [Fact]
        public void TheScheduleKeyOpensTheServersEventSchedule()
        {
            Enter();
            int now = GameTime.Instance.ServerUnixTimestamp;
            server.Events.SendEventSchedule(new EventSchedule { Events = new List<EventScheduled>
            {
                new EventScheduled { Id = "fight", Type = "settlement", Timestamp = now + 3600, TextShort = "Settlement fight" },
                new EventScheduled { Id = "over", Type = "settlement", Timestamp = now - 60 },
            } });
            server.Events.AddOneShotEvent(new EventScheduled { Id = "end", Type = "end", Timestamp = now + 7200 });
            // The event already a minute past is dropped: "fight" and the one-shot "end" remain,
            // two in all.
            Assert.True(RunUntil(() => EventScheduleManager.Instance.GetData().Events.Count == 2));

            Press(KeyCode.H);

            Assert.True(EventScheduleManager.Instance.IsEventScheduleOpen);
            // The data keeps the sent event first and the one-shot after it.
            Assert.Equal(new[] { "fight", "end" }, EventScheduleManager.Instance.GetData().Events.Select(it => it.Id));
            server.Events.RemoveOneShotEvent("end");
            // Removing the one-shot leaves only "fight".
            Assert.True(RunUntil(() => EventScheduleManager.Instance.GetData().Events.Count == 1));
        }

        [Fact]
        public void TheScheduleMovesOnToTheNextEventOnceOneHasPassed()
        {
            Enter();
            int now = GameTime.Instance.ServerUnixTimestamp;
            server.Events.SendEventSchedule(new EventSchedule { Events = new List<EventScheduled>
            {
                new EventScheduled { Id = "later", Timestamp = now + 600 },
                new EventScheduled { Id = "soon", Timestamp = now + 1 },
            } });
            // The nearest event, one second ahead, comes first.
            Assert.True(RunUntil(() => EventScheduleManager.Instance.smallestTimestamp == now + 1));

            // Within 4 s that event has passed and the next one, 600 s ahead, takes its place,
            // leaving only "later".
            Assert.True(RunUntil(() => EventScheduleManager.Instance.smallestTimestamp == now + 600, 4));
            Assert.Equal(new[] { "later" }, EventScheduleManager.Instance.GetData().Events.Select(it => it.Id));
        }

        [Fact]
        public void TheStormsSafeAreaShrinksFromTheDataStoreValuesOverTime()
        {
            Enter();
            double start = server.World.GameTime;
            var values = new Dictionary<string, Value>
            {
                { "is_storm_active", Value.Boolean(true) },
                { "storm.duration", new Value { Type = Value.ValueType.Float, FloatValue = 100 } },
                { "storm.start_time", new Value { Type = Value.ValueType.Float, FloatValue = start } },
                { "storm.safe_area_max.left", new Value { Type = Value.ValueType.Integer, IntegerValue = 0 } },
                { "storm.safe_area_max.top", new Value { Type = Value.ValueType.Integer, IntegerValue = 0 } },
                { "storm.safe_area_max.right", new Value { Type = Value.ValueType.Integer, IntegerValue = 256 } },
                { "storm.safe_area_max.bottom", new Value { Type = Value.ValueType.Integer, IntegerValue = 256 } },
                { "storm.safe_area_min.left", new Value { Type = Value.ValueType.Integer, IntegerValue = 100 } },
                { "storm.safe_area_min.top", new Value { Type = Value.ValueType.Integer, IntegerValue = 120 } },
                { "storm.safe_area_min.right", new Value { Type = Value.ValueType.Integer, IntegerValue = 140 } },
                { "storm.safe_area_min.bottom", new Value { Type = Value.ValueType.Integer, IntegerValue = 160 } },
            };
            foreach (var it in values)
            {
                // The storm reads these values from the global data store, each key prefixed
                // "world_end.".
                server.Events.SetDataStoreValue("global", "world_end." + it.Key, it.Value);
            }

            var storm = SandStorm.Instance;
            // Waits until the last values have arrived and the storm is active.
            Assert.True(RunUntil(() => storm.IsStormActive && storm.SafeArea.MinRect.Bottom == 160f && storm.SafeArea.MaxRect.Right == 256f && storm.SafeArea.MaxRect.Bottom == 256f));
            // Before the start the area is the max rect.
            Assert.Equal(new Rect2(0f, 0f, 256f, 256f), storm.SafeArea.CalculateAt(start - 1));
            // Halfway through the 100 s duration, each side is halfway: left 0 to 100 gives 50,
            // top 0 to 120 gives 60, right 256 to 140 gives 198, bottom 256 to 160 gives 208.
            Assert.Equal(new Rect2(50f, 60f, 198f, 208f), storm.SafeArea.CalculateAt(start + 50));
            // Long after the end the area stays at the min rect.
            Assert.Equal(new Rect2(100f, 120f, 140f, 160f), storm.SafeArea.CalculateAt(start + 500));
            // now, a moment after the start, the area has begun to shrink
            Rect2 current = storm.SafeArea.CalculateAt(game.GameTimeLocalExtrapolated);
            // A moment after the start, left has moved just past 0 but is still under 10.
            Assert.InRange(current.Left, 0.001f, 10f);
        }

        [Fact]
        public void TheLobbyRebuildsItsRowsFromItsModel()
        {
            var lobby = new GameObject("Lobby").AddComponent<LobbyController>();
            lobby.model = lobby.gameObject.AddComponent<LobbyModel>();
            lobby.lobbyContainer = new GameObject("Rooms", typeof(RectTransform)).GetComponent<RectTransform>();
            var room = GameObject.MakePrefab(new GameObject("Room")).AddComponent<LobbyRoom>();
            room.positionText = room.gameObject.AddComponent<Text>();
            room.nameText = new GameObject("Name").AddComponent<Text>();
            room.playersText = new GameObject("Players").AddComponent<Text>();
            room.nameText.transform.SetParent(room.transform, false);
            room.playersText.transform.SetParent(room.transform, false);
            lobby.roomPrefab = room;
            // One frame starts the controller before the model changes.
            PlayerLoop.Step(0.02f);

            lobby.model.lobby.Set = new[] { new LobbyModel.Room { name = "Duel", players = 2, maxPlayers = 2 } };
            // Only the second set remains: the rows are rebuilt from the model and not appended.
            lobby.model.lobby.Set = new[] { new LobbyModel.Room { name = "Arena", players = 3, maxPlayers = 8 } };

            var rooms = lobby.lobbyContainer.GetComponentsInChildren<LobbyRoom>();
            // Each row reads position, name and "players/max".
            Assert.Equal(new[] { "1 Arena 3/8" }, rooms.Select(it => it.positionText.text + " " + it.nameText.text + " " + it.playersText.text));
        }

        [Fact]
        public void AServerPopupIsAnsweredAndAdminCommandsRun()
        {
            Enter();
            var popup = UnityUIPopupOptions.Instance;
            // A two-option popup from a script source; the client must show it and send the answer
            // back.
            server.Events.ShowPopup(new Popup { Id = "vote", Title = "Vote", Text = "Stay or go?", Options = { "Stay", "Go" }, Source = PopupSource.Script });

            Assert.True(RunUntil(() => popup.GetOpenId() == "vote"));
            // A short wait so the buttons are built before they are read.
            RunUntil(() => false, 0.1);
            var buttons = popup.AreaButtons.GetComponentsInChildren<Button>();
            Assert.Equal(new[] { "Stay", "Go" }, buttons.Select(it => it.GetComponent<TextMeshProUGUI>().text));
            // Clicking the second button sends option 2: the answer's option number counts from
            // one.
            buttons[1].onClick.Invoke();
            Assert.True(RunUntil(() => server.Events.PopupAnswers().Count == 1));
            var answer = server.Events.PopupAnswers().Single();
            Assert.Equal(new object[] { "Alice", "vote", 2, PopupSource.Script }, new object[] { answer.CharacterName, answer.PopupId, answer.Option, answer.Source });
            // Answering closes the popup.
            Assert.Null(popup.GetOpenId());

            // The message box and the two commands come out as messenger notifications in the
            // order they were sent; the popup command's words are joined with a space.
            server.Events.ShowMessageBox("Welcome");
            server.Events.SendClientCommand("music", "theme_storm");
            server.Events.SendClientCommand("popup", "Server", "restarts");
            // The disconnect command comes last, so once it is seen the three earlier
            // notifications have arrived.
            server.Events.SendClientCommand("disconnect");
            Assert.True(RunUntil(() => messages.Contains("gameserver.disconnected")));
            // Disconnect entries are left out before taking the first three.
            Assert.Equal(new[] { "popup.show: Welcome", "audio.play_music: theme_storm", "popup.show: Server restarts" }, messages.Where(it => !it.StartsWith("gameserver")).Take(3));
        }

        [Fact]
        public void EscapeOpensTheExitMenuAndItsButtonsCloseIt()
        {
            Enter();

            Press(KeyCode.Escape);

            Assert.True(ExitMenuWindowManager.Instance.IsExitMenuOpen);
            var menu = UnityEngine.Object.FindObjectOfType<UnityUIExitMenuSettings>();
            // The Controls button closes the menu in the same call, with no frame stepped.
            menu.Controls.onClick.Invoke();
            Assert.False(ExitMenuWindowManager.Instance.IsExitMenuOpen);
        }

        [Fact]
        public void AnIdlePlayerIsDisconnectedOnlyDuringTheTutorial()
        {
            Enter();
            // 1.2 s idle, past the 0.5 s AFK time, still leaves the player in the game.
            RunUntil(() => false, 1.2);
            Assert.Equal(GameState.InGame, game.State);

            // Once the tutorial starts, idling disconnects within 3 s.
            server.Events.SendClientCustom("tutorial_start");

            Assert.True(RunUntil(() => messages.Contains("gameserver.disconnected"), 3));
            // After an AFK disconnect the client does not connect into the game again by itself.
            Assert.False(Session.Instance.AutomaticallyConnectIntoTheGame);
        }
    }

    /// <summary>
    /// In the start's in-game scene (stubs/Player): the HUD's minimap and world
    /// map, the zergs' arrows, the storm's safe area, the opportunities and the statistics.
    /// </summary>
    [Collection("engine")]
    public class WorldEventStartTests : StartFixture
    {
        public WorldEventStartTests()
        {
            // Boots the start's scene and joins with these account and character names before each
            // test.
            StartTests.BootAndJoin(rest, "mapper", "Mapper");
        }

        private static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            RunUntil(() => false, 0.05);
            Input.SetKey(key, false);
            RunUntil(() => false, 0.05);
        }

        private static string[] Names(Transform markers, string prefix)
        {
            // Includes inactive children, keeps the names with the prefix and sorts them, so
            // arrays compare in a stable order.
            return markers.GetComponentsInChildren<Transform>(true).Select(it => it.name).Where(it => it.StartsWith(prefix)).OrderBy(it => it).ToArray();
        }

        [Fact]
        public void MarkersShowOnBothMapsAndTheAdminTeleportsByTheWorldMap()
        {
            var hud = UnityUIGameInterface.Instance;
            var own = server.World.Bodies().Single();
            Vec2 at = own.Position;
            server.Events.CreateMarker(new MapMarker { Id = 1, Position = at + new Vec2(5f, 5f), Image = "icon-map-well" });
            server.Events.CreateMarker(new MapMarker { Id = 2, Position = at + new Vec2(9f, 0f), Image = "icon-map-event" });
            // Marker 1 is destroyed right after creation, so only marker 2 and the respawn marker
            // end up on the minimap.
            server.Events.DestroyMarker(1);
            Assert.True(RunUntil(() => Names(hud.Map.MarkerArea, "minimap_marker_").Contains("minimap_marker_2")));
            Assert.Equal(new[] { "minimap_marker_2", "minimap_marker_respawn" }, Names(hud.Map.MarkerArea, "minimap_marker_"));

            Press(KeyCode.KeypadPlus);
            // One press of keypad plus sets the minimap's zoom target to 10.
            Assert.Equal(10f, hud.Map.zoomDest);
            // M opens the world map, which shows the same markers.
            Press(KeyCode.M);
            var worldMap = hud.WorldMap;
            Assert.True(worldMap.IsOpen());
            Assert.Contains("worldmap_marker_2", Names(worldMap.MarkerContainer, "worldmap_marker_"));
            Assert.DoesNotContain("worldmap_marker_1", Names(worldMap.MarkerContainer, "worldmap_marker_"));

            // Shift+T over the world map sends "teleport x y" for the point under the cursor
            var info = worldMap.GetComponentInChildren<UnityUIMapInfo>();
            // The mouse is put at the screen point of the map position 20 right and 10 up from the
            // player.
            Input.SetMousePosition(info.MapContainer.TransformPoint(worldMap.Converter.MapPositionToLocalMapPos(new Vector2(at.X + 20f, at.Y + 10f))));
            Input.SetKey(KeyCode.LeftShift, true);
            Press(KeyCode.T);
            Input.SetKey(KeyCode.LeftShift, false);
            // The server moves the body to exactly that point.
            Assert.True(RunUntil(() => own.Position == at + new Vec2(20f, 10f)));
            // The client's body follows to the same game position.
            Assert.True(RunUntil(() => InGameUnits.UnityToInGame(LocalControlled.Instance.GetBodyState().transform.position) == own.Position));
        }

        [Fact]
        public void AZergAlertPointsAnArrowFromTheHudsMiddleToTheScreensEdgeUntilItsTimeout()
        {
            var own = server.World.Bodies().Single();
            var hud = GameObject.Find("ZergHUD");
            server.Events.NotifyZerg(new ZergInfo { Position = own.Position + new Vec2(60f, 30f), ThreatLevel = 3 });

            // far to the right and above: the arrow sits in the screen's top right corner, inside the padding
            Assert.True(RunUntil(() => hud.GetComponentsInChildren<UnityUIZergMarker>().Length == 1));
            var arrow = hud.GetComponentInChildren<UnityUIZergMarker>();
            // The 32-unit padding keeps the arrow inside the top right corner; the message shows
            // the last position if the wait times out.
            Assert.True(RunUntil(() => arrow.transform.localPosition == new Vector3(Screen.width / 2f - 32f, Screen.height / 2f - 32f, 0f)), arrow.transform.localPosition.ToString());
            Assert.Equal(1f, arrow.Canvas.alpha);
            // The alert's threat level reaches the manager.
            Assert.Equal(3, ZergManager.Instance.Zergs[0].ThreatLevel);
            // the server's balancing sets no detection timeout: the alert lasts 0 + 1 seconds
            Assert.True(RunUntil(() => hud.GetComponentsInChildren<UnityUIZergMarker>().Length == 0, 3));
        }

        [Fact]
        public void TheStormsSafeAreaLiesInTheFogOfWarsSquareOverTheMap()
        {
            var values = new Dictionary<string, Value>
            {
                { "is_storm_active", Value.Boolean(true) },
                { "storm.duration", new Value { Type = Value.ValueType.Float, FloatValue = 100 } },
                { "storm.start_time", new Value { Type = Value.ValueType.Float, FloatValue = server.World.GameTime - 1000 } },
            };
            foreach (var side in new[] { "left", "top", "right", "bottom" })
            {
                values["storm.safe_area_max." + side] = new Value { Type = Value.ValueType.Integer, IntegerValue = side == "left" || side == "top" ? 0 : 256 };
                // The min rect runs from 64 to 192 on each axis of the 256 square, the middle
                // half.
                values["storm.safe_area_min." + side] = new Value { Type = Value.ValueType.Integer, IntegerValue = side == "left" || side == "top" ? 64 : 192 };
            }
            foreach (var it in values)
            {
                server.Events.SetDataStoreValue("global", "world_end." + it.Key, it.Value);
            }

            var storm = SandStorm.Instance;
            // Up to 15 s for the storm values to arrive.
            Assert.True(RunUntil(() => storm.IsStormActive && storm.SafeArea.MinRect.Bottom == 192f && storm.SafeArea.MaxRect.Right == 256f, 15));
            // long shrunk: the middle half of the map, in the middle of the fog's texture
            Rect2 safe = storm.SafeArea.CalculateAt(Game.Instance.GameTimeLocalExtrapolated);
            // 64 of 256 is 0.25 in the fog texture's space, and 192 is 0.75.
            Assert.Equal(new Vector3(0.25f, 0f, 0.25f), FOWSystem.instance.TransformPointToFOWTextureSpace(new Vector3(safe.Min.X, 0f, safe.Min.Y)));
            Assert.Equal(new Vector3(0.75f, 0f, 0.75f), FOWSystem.instance.TransformPointToFOWTextureSpace(new Vector3(safe.Max.X, 0f, safe.Max.Y)));
            // The minimap holds a storm overlay.
            Assert.NotNull(UnityUIGameInterface.Instance.Map.GetComponentInChildren<UnityUIStorm>());
        }

        [Fact]
        public void TheKnownOpportunitiesAreTrackedSolvedAndHintedNearMarkersAndInZones()
        {
            var hints = new List<string>();
            UKMessenger.AddListener<string>("ev.system_msg", new GameObject("Listener"), it => hints.Add(it));
            var manager = OpportunitiesManager.Instance;
            var own = server.World.Bodies().Single();

            // the window's first Track is the first other opportunity, then the tracked one's untrack
            SettingsTests.Enter("key O", "click Track", "click Track", "click Track");
            Assert.Equal(new[] { "opt_controls_screenshot" }, manager.GetData().Tracked.Select(it => it.Id));
            Assert.Equal("opt_study_map", manager.GetData().Other.Last().Id);
            // The HUD's list shows the same tracked opportunity.
            Assert.Equal(new[] { "opt_controls_screenshot" }, UnityUIGameInterface.Instance.OpportunitiesHUD.OpportunityList.List.get.Select(it => it.Id));

            // the world map is studied; the map's zone and a marker near the player give hints
            SettingsTests.Enter("key O", "key M");
            // A marker at the player's own position carries an opportunity hint.
            server.Events.CreateMarker(new MapMarker { Id = 7, Position = own.Position, Image = "icon-map-camp", OpportunityShowed = "opt_chat_clan" });
            // Up to 12 s for the marker's hint and the zone opportunity's completion.
            Assert.True(RunUntil(() => hints.Contains("opt_chat_clan") && manager.GetData().Completed.Any(it => it.Id == "opt_enter_zone"), 12));
            Assert.Contains("opt_study_map", manager.GetData().Completed.Select(it => it.Id));
            // Completing others leaves the tracked one as it was.
            Assert.Equal(new[] { "opt_controls_screenshot" }, manager.GetData().Tracked.Select(it => it.Id));
        }

        [Fact]
        public void StatisticsStatsAndLeaderboardShowAndTheSessionsStatsAreSavedOnLeaving()
        {
            // A null cluster id is passed as an empty string; the two entries are given out of
            // score order.
            rest.State.SetLeaderboardEntry(NewSession.Instance.ClusterId ?? "", 1, 11, "Iron Clan", 40);
            rest.State.SetLeaderboardEntry(NewSession.Instance.ClusterId ?? "", 1, 12, "Gold Clan", 90);

            SettingsTests.Enter("key L");
            var page = StatisticsWindowManager.Instance.Tabs[0].Content;
            Assert.True(RunUntil(() => page.ContainerClanStatistic.List.get.Count == 2));
            var rows = page.ContainerClanStatistic.ContentRect.GetComponentsInChildren<UnityUIClanStatisticListItem>();
            // The clan rows are sorted by score, best first, and ranked from 1.
            Assert.Equal(new[] { "#1 Gold Clan 90", "#2 Iron Clan 40" }, rows.Select(it => it.Rank.text + " " + it.Name.text + " " + it.Score.text));
            // the player has no clan: no own row
            Assert.Equal("no clan", page.OwnName.text);
            // the page's leaderboard shows the service's entries, best first
            var leaderboard = page.GetComponentInChildren<LeaderboardController>().leaderboardContainer;
            Assert.True(RunUntil(() => leaderboard.childCount == 2));
            // The leaderboard rows are sorted the same way but show the position without "#".
            Assert.Equal(new[] { "1 Gold Clan 90", "2 Iron Clan 40" }, leaderboard.GetComponentsInChildren<LeaderboardRow>().Select(it => it.positionText.text + " " + it.nameText.text + " " + it.scoreText.text));

            SettingsTests.Enter("key L", "key C");
            var stats = UnityEngine.Object.FindObjectOfType<UnityUIStats>();
            // Health, energy and run speed of the fresh character.
            Assert.Equal(new[] { "100", "100", "600" }, new[] { stats.HealthNumber.text, stats.EnergyNumber.text, stats.RunSpeedNumber.text });
            Assert.Equal(new[] { "INGAME_UI.HEALTH", "INGAME_UI.RUN_SPEED" }, new[] { stats.HealthTitle.text, stats.RunSpeedTitle.text });

            SettingsTests.Enter("key F7");
            // F7 disconnects; the session's stats are saved while leaving.
            Assert.True(RunUntil(() => Game.Instance.State == GameState.Disconnected));
            var saved = Data.Deserialize<SessionStats.StatsContainer>(Storage.Instance.LoadBinary("sessionstats"));
            // The saved stats hold one entry for this character.
            var own = saved.Stats.Single(it => it.ClusterCharacterId == NewSession.Instance.ClusterCharacterId);
            Assert.Equal(NewSession.Instance.ClusterId, own.ClusterId);
            Assert.Equal(0, own.Death);
        }
    }
}
