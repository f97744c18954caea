// Part of the start (stubs/Player): the scenes the client loads, which are not written, made as
// builders (SceneManager.RegisterBuilder) holding the objects the code looks up and the field
// values a scene would give them. "Bootstrap" is the first scene; it loads Menu
// (Bootstrap.SceneToLoad), the menu loads "parallax", Loader loads World and IngameUI, and
// UnityUILoader loads "unityUI".
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Player.SceneObjects;

namespace Player
{
    public static partial class Scenes
    {
        public const string First = "Bootstrap";

        /// <summary>
        /// The menu's screens (with their CanvasGroup) and popups, for the console to report.
        /// </summary>
        public static readonly List<CanvasGroup> Screens = new List<CanvasGroup>();
        public static readonly List<GameObject> Popups = new List<GameObject>();

        public static void Register()
        {
            SceneManager.RegisterBuilder(First, Bootstrap);
            SceneManager.RegisterBuilder("Menu", Menu);
            SceneManager.RegisterBuilder("parallax", () => Obj("Parallax"));
            SceneManager.RegisterBuilder("World", World);
            SceneManager.RegisterBuilder("IngameUI", IngameUI);
            SceneManager.RegisterBuilder("unityUI", WindowsUI);
            SceneManager.RegisterBuilder(DevToolScenes.SceneBot, DevToolScenes.Bot);
            TrailerScenes.Register();
        }

        private static void Bootstrap()
        {
            var splash = Obj("BootstrapSplash");
            var boot = Script(Obj("Bootstrap"), "Bootstrap");
            Set(boot, "RunInBackground", true);
            Set(boot, "FpsLimit", 60);
            Set(boot, "SceneToLoad", "Menu");
            Set(boot, "DestroyAfterLoading", new[] { splash });
            Script(Obj("Log4NetManager"), "Log4NetManager");
            // starts Steam in its Awake and stays across scenes
            Obj("SteamManager").AddComponent<SteamManager>();
            DevToolScenes.Tracking(Script(Obj("Tracking"), "Tracking"));
        }

        /// <summary>
        /// The singletons of the start and the out-of-game menu. ClientConfig comes first: the
        /// others read its settings in their Start.
        /// </summary>
        private static void Menu()
        {
            var config = Script(Obj("ClientConfig"), "ClientConfig");
            // the stand-in's cluster group; the character slots offer the server-open notification,
            // and the marketplace's token is asked for
            Set(config, "ClusterGroup", "local");
            Set(config, "IsUsingCharacterServerStartNotifications", true);
            Set(config, "UseSwapsterTokenPopup", true);
            var services = Obj("Services");
            var singletons = new Dictionary<string, Component>();
            foreach (var name in new[] {
                "PrilaRia.GameListener", "PrilaRia.Game", "Session", "NewSession", "InvokeManager",
                "AccountRestApi", "EmailRestApi", "ChallengesRestApi", "ProductsRestApi",
                "DataServicePing", "DataServiceServers", "DataServiceCustomizations", "DataServiceChallenges", "DataServiceMoveItem",
                "GlobalBalancing", "Items", "Skills", "Translation", "UnityUISprites", "UnityUITemplates",
                "AudioSetup", "AudioManager", "AudioController", "InputMode", "DevTools", "GlobalHotkeys",
                "UnityUIScreenManager", "UnityUILoader", "BotCheck", "AutoLoginViaSteam" })
            {
                singletons[name] = Script(Obj(name, services.transform), name);
            }
            if (singletons["InputMode"] != null)
            {
                // binds the keys of the InputManager that InputMode brought
                Script(singletons["InputMode"].gameObject, "InputConfigReader");
            }
            Set(singletons["BotCheck"], "SceneBot", DevToolScenes.SceneBot);
            UiAssets(singletons["UnityUITemplates"], singletons["UnityUISprites"]);
            // the language loads at start; the --dork flag turns that off
            Set(singletons["Translation"], "IsDorkDork", false);
            var mixer = Resources.Load<AudioMixer>("Audio/MasterMixer");
            Set(singletons["AudioManager"], "Mixer", mixer);
            SettingsScenes.Menu(services.transform, singletons["UnityUITemplates"], singletons["AudioManager"]);
            var loader = Script(Obj("Loader", services.transform), "Loader");
            Set(loader, "WorldScene", "World");
            Set(loader, "UiScene", "IngameUI");

            Obj("MasterAudio").AddComponent<DarkTonic.MasterAudio.MasterAudio>();
            var fader = Script(Obj("AudioMixerSnapshotFader", services.transform), "AudioMixerSnapshotFader");
            Set(fader, "Mixer", mixer);
            Set(fader, "FadeTime", 0.5f);
            Set(fader, "DefaultSnapshot", mixer.FindSnapshot("Menu"));

            var canvas = Obj("MenuCanvas");
            canvas.AddComponent<Canvas>();
            var ui = canvas.transform;

            var navigation = Obj("AccountMenu", ui);
            var accountMenu = Script(navigation, "UnityUIAccountMenu");
            foreach (var text in new[] { "Name", "Title", "CharacterCount", "FameCount", "UnlockCount", "ChallengesCount", "CustomizeCount" })
            {
                Set(accountMenu, text, Label(text, navigation.transform));
            }
            Set(accountMenu, "Profile", Obj("Profile", navigation.transform).AddComponent<Image>());
            Set(accountMenu, "Character", TriggerBtn("Characters", navigation.transform, "CLICK_MAIN_CHAR"));
            Set(accountMenu, "Challenge", TriggerBtn("Challenges", navigation.transform, "CLICK_MAIN_CHALLENGES"));
            Set(accountMenu, "Customize", TriggerBtn("Customize", navigation.transform, "CLICK_MAIN_CUSTOMIZE"));
            Set(accountMenu, "ChallengesBadge", Obj("ChallengesBadge", navigation.transform));
            Set(accountMenu, "CustomizeBadge", Obj("CustomizeBadge", navigation.transform));
            Set(accountMenu, "LangCharacterCount", "MENU.CHARACTER_COUNT");
            Set(accountMenu, "LangFameRank", "MENU.FAME_RANK");
            Set(accountMenu, "LangUnlockedOptions", "MENU.UNLOCKED_OPTIONS");

            var screens = new[] {
                MenuScreen("SPLASH", ui), MenuScreen("LOGIN", ui), MenuScreen("REGISTER", ui), MenuScreen("LOGIN_STEAM", ui),
                MenuScreen("MAILCHECK", ui), MenuScreen("MAIN_CHAR", ui), MenuScreen("MAIN_CHALLENGE", ui), MenuScreen("MAIN_CUSTOMIZE", ui),
                MenuScreen("CHAR_CREATION", ui), MenuScreen("SERVERLIST", ui), MenuScreen("CONNECTING", ui), MenuScreen("LOADING", ui),
                MenuScreen("RECONNECTING", ui)
            };
            Script(screens[0].gameObject, "UnityUIScreenSplash");
            Login(screens[1].transform);
            Register(screens[2].transform);
            MailCheck(screens[4].transform);
            Characters(screens[5].transform);
            Challenges(screens[6].transform);
            Set(accountMenu, "CustomizeCharacter", Customize(screens[7].transform));
            CharacterCreation(screens[8].transform);
            ServerList(screens[9].transform);
            TriggerBtn("Cancel", screens[12].transform, "CANCEL");
            // on every screen whose state takes QUIT (the server list's only under Steam: USE_STEAM,
            // as ClientConfig reads it, without --no-steam)
            bool steam = System.Environment.GetEnvironmentVariable("USE_STEAM") == "true" && !UKCommandLineHelper.HasParameter(System.Environment.GetCommandLineArgs(), "--no-steam");
            foreach (var s in screens)
            {
                if (s != screens[9] || steam)
                {
                    TriggerBtn("Quit", s.transform, "QUIT");
                }
            }

            DevToolScenes.Feedback(ui);
            FreeUntilTimestamp(ui);

            TrailerScenes.Menu();
            var menu = Script(Obj("OutOfGameMenu"), "OutOfGameMenu");
            Set(menu, "Screens", System.Array.ConvertAll(screens, s => s.gameObject.GetComponent("UnityUIScreen")));
            Set(menu, "MainNavigation", accountMenu);
            Set(menu, "MixerSnapshotMenu", mixer.FindSnapshot("Menu"));
            Set(menu, "MixerSnapshotIngame", mixer.FindSnapshot("Ingame"));

            var popup = Obj("Popup", ui);
            popup.AddComponent<CanvasGroup>();
            Window(popup);
            var popupScript = Set(Set(Script(popup, "UnityUIPopup"), "Textbox", Label("Text", popup.transform)), "Message", "popup.show");
            OnClick(Btn("Close", popup.transform), popupScript, "ClosePopup");
            if (popupScript != null)
            {
                Popups.Add(popup);
            }
            var yesNo = Obj("PopupYesNo", ui);
            Window(yesNo);
            var yesNoScript = Script(yesNo, "UnityUIPopupYesNo");
            Set(yesNoScript, "Title", Label("Title", yesNo.transform));
            Set(yesNoScript, "Textbox", Label("Text", yesNo.transform));
            Set(yesNoScript, "ButtonYes", Btn("Yes", yesNo.transform));
            Set(yesNoScript, "ButtonNo", Btn("No", yesNo.transform));
            if (yesNoScript != null)
            {
                Popups.Add(yesNo);
            }
        }

        /// <summary>
        /// The templates and sprites the in-game interface takes from UnityUITemplates and
        /// UnityUISprites.
        /// </summary>
        public static void UiAssets(Component templates, Component sprites)
        {
            ItemScenes.AddTemplates(templates);
            AddSocialTemplates(templates);
            AddSkillTemplates(templates);
            WorldEventScenes.Menu(templates, sprites);
        }

        /// <summary>
        /// The window a popup sizes and places (UnityUIWindow and its UnityUIProperties).
        /// </summary>
        private static void Window(GameObject go)
        {
            var window = Script(go, "UnityUIWindow");
            Set(window, "WindowRect", go.GetComponent<RectTransform>());
            Set(window, "Title", Label("WindowTitle", go.transform));
            Set(window, "Properties", Script(go, "UnityUIProperties"));
        }

        /// <summary>
        /// A UnityUIScreen shown in the menu state of that name.
        /// </summary>
        private static CanvasGroup MenuScreen(string state, Transform ui)
        {
            var go = Obj("Screen" + state, ui);
            var group = go.AddComponent<CanvasGroup>();
            if (Set(Set(Script(go, "UnityUIScreen"), "State", state), "canvas", group) != null)
            {
                Screens.Add(group);
            }
            return group;
        }

        private static void Login(Transform screen)
        {
            var login = Script(Btn("Login", screen).gameObject, "UnityUISessionLogin");
            var username = Field("Username", screen);
            // the name typed last comes back (PlayerPrefs "username", which a bug report names)
            Set(Set(Script(username.gameObject, "UnityUISetTextFromPlayerPrefs"), "TextInput", username), "PlayerPrefsKey", "username");
            Set(login, "Username", username);
            Set(login, "Password", Field("Password", screen));
            Set(Script(Btn("ResetPassword", screen).gameObject, "UnityUISessionResetPassword"), "Username", username);
            TriggerBtn("Register", screen, "SHOW_REGISTER");
        }

        private static void Register(Transform screen)
        {
            var register = Script(screen.gameObject, "UnityUISessionRegister");
            Set(register, "Register", Btn("Register", screen));
            foreach (var field in new[] { "Username", "Password", "PasswordAgain", "Key" })
            {
                Set(register, field, Field(field, screen));
            }
            TriggerBtn("Cancel", screen, "CANCEL");
        }

        private static void MailCheck(Transform screen)
        {
            var check = Script(screen.gameObject, "UnityUIMailCheck");
            Set(check, "InputMail0", Field("Mail", screen));
            Set(check, "InputMail1", Field("MailAgain", screen));
            Set(check, "ToggleNewsletterAlpha", Obj("NewsletterAlpha", screen).AddComponent<Toggle>());
            Set(check, "ToggleNewsletterAll", Obj("NewsletterAll", screen).AddComponent<Toggle>());
            Set(check, "Panel", Obj("NoMailPanel", screen));
            OnClick(Btn("Send", screen), check, "SendVerification");
            TriggerBtn("Cancel", screen, "CANCEL");
        }

        /// <summary>
        /// The seasons table: a row per cluster holding its characters table, a slot per
        /// character, free slot or slot to buy.
        /// </summary>
        private static void Characters(Transform screen)
        {
            var slot = Obj("Character");
            slot.AddComponent<RectTransform>();
            var character = Script(slot, "UnityUIClusterCharacter");
            Set(character, "TextName", Label("Name", slot.transform));
            Set(character, "TextServer", Label("Server", slot.transform));
            var panelCharacter = Obj("PanelCharacter", slot.transform);
            var panelNotification = Obj("PanelNotification", slot.transform);
            var panelEmpty = Obj("PanelEmpty", slot.transform);
            var panelBuy = Obj("PanelBuy", slot.transform);
            Set(character, "PanelCharacter", panelCharacter);
            Set(character, "PanelCharacterNotification", panelNotification);
            Set(character, "PanelEmpty", panelEmpty);
            Set(character, "PanelBuy", panelBuy);
            var notification = Obj("Notification", panelNotification.transform).AddComponent<Toggle>();
            Set(character, "Notification", notification);
            OnValueChanged(notification, character, "OnNotificationChanged");
            var play = Btn("Play", panelCharacter.transform);
            var queue = Btn("Queue", panelCharacter.transform);
            Set(character, "ButtonPlay", play);
            Set(character, "ButtonQueue", queue);
            OnClick(play, character, "Join");
            OnClick(queue, character, "Join");
            OnClick(Btn("Delete", panelCharacter.transform), character, "Delete");
            OnClick(Btn("Create", panelEmpty.transform), character, "Create");
            BuyButton(Btn("Buy", panelBuy.transform));

            var row = Obj("Cluster");
            row.AddComponent<RectTransform>();
            var characters = Script(row, "UnityUIClusterCharactersTable");
            Set(characters, "TitelBar", Label("Title", row.transform));
            Set(characters, "ContentRect", Obj("Content", row.transform).GetComponent<RectTransform>());
            Set(characters, "ContentTemplate", GameObject.MakePrefab(slot));

            var clusters = Script(screen.gameObject, "UnityUIClustersTable");
            Set(clusters, "ContentRect", Obj("Content", screen).GetComponent<RectTransform>());
            Set(clusters, "ContentTemplate", GameObject.MakePrefab(row));
        }

        /// <summary>
        /// The chosen server (at first the best one) with its Join button, and the cluster's
        /// servers to choose from (a row's Choose makes it the chosen one).
        /// </summary>
        private static void ServerList(Transform screen)
        {
            var view = Obj("Server", screen);
            var chosen = Script(view, "UnityUIClusterServer");
            ServerFields(chosen, view.transform, "Join", "Queue");
            OnClick(view.transform.Find("Join").GetComponent<Button>(), chosen, "Join");
            OnClick(view.transform.Find("Queue").GetComponent<Button>(), chosen, "Join");
            Set(chosen, "ServerList", Obj("ServerListPanel", view.transform));

            var row = Obj("ServerRow");
            row.AddComponent<RectTransform>();
            ServerFields(Script(row, "UnityUIClusterServer"), row.transform, "Choose", "ChooseQueue");
            var table = Script(Obj("Table", view.transform), "UnityUIClusterServersTable");
            Set(table, "BestServer", chosen);
            Set(table, "ContentRect", Obj("Content", view.transform).GetComponent<RectTransform>());
            Set(table, "ContentTemplate", GameObject.MakePrefab(row));
            TriggerBtn("Back", screen, "CANCEL");
        }

        private static void ServerFields(Component server, Transform go, string join, string queue)
        {
            Set(server, "TextName", Label("Name", go));
            Set(server, "TextPing", Label("Ping", go));
            Set(server, "TextPrimeTime", Label("PrimeTime", go));
            Set(server, "ButtonJoin", Btn(join, go));
            Set(server, "ButtonQueue", Btn(queue, go));
        }

        /// <summary>
        /// The world: InGameRoot (the loader waits for it), the map spawner (off until the loader
        /// hands it the map and turns it on), the fog of war and the managers of the bodies,
        /// entities and events in it, with the configuration and art of WorldScenes. Their other
        /// fields keep the scene's defaults.
        /// </summary>
        private static void World()
        {
            Script(Obj("InGameRoot"), "InGameRoot");
            var spawner = Script(Obj("MapSpawner"), "MapSpawner") as Behaviour;
            if (spawner != null)
            {
                spawner.enabled = false;
            }
            // the terrain loader each zone with a terrain asset copies (the terrain art is blank)
            Set(spawner, "PrefabTerrainLoader", Script(GameObject.MakePrefab(Obj("TerrainLoader")), "TerrainLoader"));
            // the fog of war's square (FOWSystem.worldSize) centred over the stand-in server's
            // 256 x 256 map
            Obj("FOWSystem").AddComponent<FOWSystem>().transform.position = new Vector3(128f, 0f, 128f);
            // the control of the player's body, with the LocalControlled and InputReader it requires
            // on the same object, the markers of its server and local positions and the world
            // cursor the reader aims at
            var local = Script(Obj("LocalPlayer"), "LocalControlledManager");
            if (local != null)
            {
                var controlled = local.gameObject.GetComponent("LocalControlled");
                Set(controlled, "ServerPositionMarker", Obj("ServerPosition").transform);
                Set(controlled, "LocalPositionMarker", Obj("LocalPosition").transform);
                Set(local.gameObject.GetComponent("InputReader"), "Cursor", Obj("Cursor"));
            }
            var factory = Script(Obj("SkinnedMeshFactory"), "SkinnedMeshFactory");
            WorldScenes.MeshFactory(factory);
            Set(Script(Obj("BodyManager"), "BodyManager"), "Prefab", Body(factory as SkinnedMeshFactory));
            var managers = new Dictionary<string, Component>();
            foreach (var name in new[] {
                "MapCurrent", "GameTime", "StaticManager", "ProjectileManager",
                "GameEventManager", "InteractionManager",
                "FootstepManager", "VfxManager", "InGamePrefabDb", "EffectLinkMananger", "DataCastMode", "ZergManager",
                "EventScheduleManager", "DataServiceClans", "DataServiceDataStore",
                "DataServiceGlobalEntityIds", "DataServiceGeneralStorage", "DataServiceClientCalling" })
            {
                managers[name] = Script(Obj(name), name);
            }
            WorldScenes.Prefabs(managers["InGamePrefabDb"], managers["ProjectileManager"], managers["VfxManager"]);
            WorldEventScenes.World(local != null ? local.transform : null);
            ItemScenes.World(local != null ? local.transform : null);
            DevToolScenes.World(local != null ? local.transform : null);
            WorldScenes.Zones(spawner, GameObject.Find("Focus"));
        }

        /// <summary>
        /// The body BodyManager spawns for each body in the world: its state with the rotation and
        /// aim transforms, its network control, the animation of its state and the parts of
        /// WorldScenes.Body (blank art).
        /// </summary>
        internal static GameObject Body(SkinnedMeshFactory factory)
        {
            var body = GameObject.MakePrefab(Obj("Body"));
            body.AddComponent<CapsuleCollider>();
            Script(body, "NetworkControlled");
            var toAnimation = Script(body, "BodyStateToAnimation");
            Set(toAnimation, "AnimationInfoDb", Set(Script(Obj("Animations"), "AssetAnimationInfoDb"), "SkillAnimationInfos", WorldScenes.SkillAnimations()));
            // the run animation plays at normal speed at the top speed of a player (6 per second)
            Set(toAnimation, "NormalSpeed", 6f);
            var state = body.GetComponent("BodyState");
            if (state != null)
            {
                var rotation = Obj("Rotation", body.transform).transform;
                Set(state, "RotationTransform", rotation);
                Set(state, "AimRotationTransform", Obj("Aim", rotation).transform);
            }
            WorldScenes.Body(body, factory);
            return body;
        }

        /// <summary>
        /// The in-game interface: the window managers (skills: SkillScenes), the HUD and the Lua GUI
        /// over it; its Logout button takes the player back to the menu (QUIT).
        /// </summary>
        private static void IngameUI()
        {
            // named as the dev tools' "show ui" toggle looks it up
            var canvas = Obj("UnityUI");
            canvas.AddComponent<Canvas>();
            // Alt+1 shows and hides it
            Set(Script(canvas, "UnityUIShowHideLabel"), "Label", "ingame-ui");
            foreach (var name in new[] { "UnityUIWindowManager", "GeneralWindowManager", "ItemContainerManager", "UnityUIItemContainerWindowManager" })
            {
                Script(Obj(name, canvas.transform), name);
            }
            ItemScenes.IngameUI(canvas.transform);
            TriggerBtn("Logout", canvas.transform, "QUIT");
            ChallengeHud(canvas.transform);
            WorldEventScenes.IngameUI(canvas.transform);
            DevToolScenes.InGame(canvas.transform);
            var hud = Hud(canvas.transform);
            WorldEventScenes.Maps(hud);
            SocialWindows(canvas.transform);
            SkillWindows(canvas.transform);
            LuaGuiScenes.LuaGui(canvas.transform, hud);
        }

        private static void WindowsUI()
        {
            Obj("WindowsCanvas").AddComponent<Canvas>();
        }
    }
}
