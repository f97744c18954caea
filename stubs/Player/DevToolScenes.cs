// Part of the start (stubs/Player): the developer and support tools as the scenes hold them, with
// the field values their scripts need: the tracking sinks under Tracking (Bootstrap), the feedback
// form (Menu), the command console, dev tools panel, performance line, network debug overlay, bug
// report hint and data admin browser (IngameUI), the camera and the focus that moves the world
// cursor with the mouse (World), and the scene "Bot" that BotCheck loads with
// -bot: the services the bot drives and the Bot itself.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneObjects;

namespace Player
{
    public static class DevToolScenes
    {
        public const string SceneBot = "Bot";

        /// <summary>
        /// The REST stand-in's prefix the tracking calls go to (Program.PointAt sets it).
        /// </summary>
        public static string RestPrefix;

        /// <summary>
        /// Piwik (configured for a local build, pointed at the REST stand-in), Unity Analytics and
        /// the fps and ping reports, under the Tracking object.
        /// </summary>
        public static void Tracking(Component tracking)
        {
            if (tracking == null)
            {
                return;
            }
            var piwikGo = Obj("Piwik", tracking.transform);
            var config = Script(piwikGo, "PiwikTrackingConfigFromBuildInfo");
            var configType = typeof(UKMessenger).Assembly.GetType("PiwikTrackingConfigFromBuildInfo+PiwikConfig");
            var local = Activator.CreateInstance(configType);
            configType.GetField("Name").SetValue(local, "local");
            configType.GetField("PiwikUrl").SetValue(local, RestPrefix != null ? RestPrefix.TrimEnd('/') + "/tracking/piwik.php" : "");
            configType.GetField("IdSite").SetValue(local, "1");
            configType.GetField("BaseUrl").SetValue(local, "http://client.local");
            Set(config, "Configs", new[] { local });
            Set(tracking, "Piwik", piwikGo.GetComponent("PiwikTracking"));
            Set(tracking, "UnityAnalytics", Script(Obj("UnityAnalytics", tracking.transform), "TrackingUnityAnalytics"));
            Script(tracking.gameObject, "FPSTracking");
            Script(tracking.gameObject, "PingTracking");
        }

        /// <summary>
        /// The feedback form (shown by its CanvasGroup) with its Send and Close buttons; office
        /// hours 8 to 17 UTC on weekdays.
        /// </summary>
        public static void Feedback(Transform ui)
        {
            var go = Obj("Feedback", ui);
            var group = go.AddComponent<CanvasGroup>();
            var feedback = Script(go, "UnityUIFeedback");
            Set(feedback, "Screenshot", Obj("Screenshot", go.transform).AddComponent<RawImage>());
            Set(feedback, "Message", Field("Message", go.transform));
            Set(feedback, "EMail", Field("EMail", go.transform));
            Set(feedback, "IncludeScreenshot", Obj("IncludeScreenshot", go.transform).AddComponent<Toggle>());
            Set(feedback, "NoScreenshotTexture", new Texture2D(8, 8));
            Set(feedback, "Canvas", group);
            Set(feedback, "TimeFrom", 8);
            Set(feedback, "TimeTo", 17);
            Set(feedback, "Days", new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday });
            OnClick(Btn("Send", go.transform), feedback, "Post");
            OnClick(Btn("CloseFeedback", go.transform), feedback, "Close");
        }

        /// <summary>
        /// The in-game tools: the command console (Shift+CONSOLE), the dev tools panel
        /// (TOGGLE_DEVTOOLS), the performance line and network debug overlay (TOGGLE_PING) and the
        /// data admin (OPEN_DATA_ADMIN).
        /// </summary>
        public static void InGame(Transform canvas)
        {
            var consoleGo = Obj("CommandConsole", canvas);
            var consolePanel = Obj("ConsolePanel", consoleGo.transform);
            var console = Script(consoleGo, "UnityUICommandConsole");
            Set(console, "Panel", consolePanel.GetComponent<RectTransform>());
            Set(console, "CommandOutput", Txt("CommandOutput", consolePanel.transform));
            Set(console, "CommandInput", Field("CommandInput", consolePanel.transform));
            OnClick(Btn("CopyOutput", consolePanel.transform), console, "CopyOutput");
            OnClick(Btn("ClearOutput", consolePanel.transform), console, "ClearOutput");

            // on a canvas of its own: "show ui" hides the in-game interface, not the panel it sits in
            var devCanvas = Obj("DevToolsCanvas");
            devCanvas.AddComponent<Canvas>();
            var devGo = Obj("DevTools", devCanvas.transform);
            var devPanel = Obj("DevToolsPanel", devGo.transform);
            var devTools = Script(devGo, "UnityUIDevTools");
            Set(devTools, "Panel", devPanel.GetComponent<RectTransform>());
            Set(devTools, "PanelLeft", Obj("Toggles", devPanel.transform).GetComponent<RectTransform>());
            Set(devTools, "PanelRight", Obj("Commands", devPanel.transform).GetComponent<RectTransform>());
            var toggleRow = GameObject.MakePrefab(Obj("DevToggle", canvas));
            toggleRow.AddComponent<Toggle>();
            Txt("Label", toggleRow.transform);
            var commandRow = GameObject.MakePrefab(Obj("DevCommand", canvas));
            commandRow.AddComponent<Button>();
            Txt("Label", commandRow.transform);
            Set(devTools, "LayoutToggle", toggleRow.GetComponent<RectTransform>());
            Set(devTools, "LayoutCommand", commandRow.GetComponent<RectTransform>());

            var debugGui = Script(Obj("NetworkDebugGui", canvas), "NetworkDebugGui");
            Script(Obj("GameStatsManager", canvas), "GameStatsManager");
            var statsGo = Obj("PerformanceStats", canvas);
            var statsPanel = Obj("StatsPanel", statsGo.transform);
            var stats = Script(statsGo, "UnityUIPerformanceStats");
            Set(stats, "Panel", statsPanel.transform);
            Set(stats, "Text", Txt("StatsText", statsPanel.transform));
            Set(stats, "NetworkDebugGui", debugGui);
            statsPanel.SetActive(false);
            // Alt+3 (showhide.toggle.3) shows and hides what is labelled debug
            Script(Obj("ShowHide"), "UnityUIShowHide");
            Set(Script(statsGo, "UnityUIShowHideLabel"), "Label", "debug");

            Set(Script(Obj("BugReportHint", canvas), "UnityUIBugReport"), "Text", Label("Text", canvas.Find("BugReportHint")));

            DataAdmin(canvas);
        }

        /// <summary>
        /// The data admin panel (hidden until toggled): the tree browser page and the search page.
        /// </summary>
        private static void DataAdmin(Transform canvas)
        {
            var adminGo = Obj("DataAdmin", canvas);
            var panel = Obj("DataAdminPanel", adminGo.transform);
            Set(Script(adminGo, "DataAdminToggler"), "ToggleObject", panel);
            var pages = Script(Obj("Pages", panel.transform), "PagesByName");
            Set(pages, "ActivePageName", "Browser");
            // the tabs above the pages
            OnClick(Btn("BrowserTab", panel.transform), pages, "SetActivePage", "Browser");
            OnClick(Btn("SearchTab", panel.transform), pages, "SetActivePage", "Search");

            var browser = Obj("Browser", pages.transform);
            var node = GameObject.MakePrefab(Obj("Node", canvas));
            var treeNode = Script(node, "UnityUITreeNode");
            Set(treeNode, "Name", Txt("Name", node.transform));
            // its caption is the UI Text the node turns to "v" when open and back to ">"
            var toggleChilds = Obj("ToggleChilds", node.transform).AddComponent<Button>();
            Txt("Text", toggleChilds.transform).text = ">";
            Set(treeNode, "ToggleChilds", toggleChilds);
            OnClick(toggleChilds, treeNode, "OnToggleChilds");
            Set(treeNode, "Value", Field("Value", node.transform));
            var setValue = Btn("ButtonSet", node.transform);
            var getValue = Btn("ButtonGet", node.transform);
            Set(treeNode, "SetValue", setValue);
            Set(treeNode, "GetValue", getValue);
            OnClick(setValue, treeNode, "OnSetValue");
            OnClick(getValue, treeNode, "OnGetValue");
            Set(treeNode, "ChildsRoot", Obj("Childs", node.transform).transform);
            OnClick(Btn("RootHere", node.transform), treeNode, "RootTreeToThisPath");

            var treeRoot = Script(Obj("Tree", browser.transform), "UnityUITreeRoot");
            Set(treeRoot, "Path", "/");
            Set(treeRoot, "PrefabNode", treeNode);
            Set(treeRoot, "TextRoot", Txt("TreePath", browser.transform));
            Set(treeRoot, "InputFieldRoot", Field("InputFieldRoot", browser.transform));
            Set(treeRoot, "InputFieldHighlight", Field("InputFieldHighlight", browser.transform));
            OnClick(Btn("Go", browser.transform), treeRoot, "ResetPathToInputField");
            OnClick(Btn("Up", browser.transform), treeRoot, "ResetPathToUp");
            OnClick(Btn("Root", browser.transform), treeRoot, "ResetPathToRoot");
            OnClick(Btn("GetAll", browser.transform), treeRoot, "GetAllValues");

            var searchPage = Obj("Search", pages.transform);
            var result = GameObject.MakePrefab(Obj("SearchResult", canvas));
            Btn("Button", result.transform);
            Txt("Text", result.transform);
            var search = Script(searchPage, "DataAdminSearch");
            Set(search, "InputFieldFilter", Field("InputFieldFilter", searchPage.transform));
            Set(search, "InputFieldDepth", Field("InputFieldDepth", searchPage.transform));
            Set(search, "InputId", Field("InputId", searchPage.transform));
            Set(search, "TextInfo", Txt("SearchInfo", searchPage.transform));
            Set(search, "Root", Obj("Results", searchPage.transform));
            Set(search, "TreeRoot", treeRoot);
            Set(search, "PrefabSearchResult", result);
            OnClick(Btn("Entity", searchPage.transform), search, "SetRootIdEntity");
            OnClick(Btn("LoadAll", searchPage.transform), search, "LoadAll");
            OnClick(Btn("Filter", searchPage.transform), search, "UpdateFilter");
            OnClick(Btn("Depth", searchPage.transform), search, "UpdateDepth");
            panel.SetActive(false);
        }

        /// <summary>
        /// The world's camera (the main camera with its shaker, fog of war and shadow pass, in a rig
        /// looking down at the focus it follows) and the focus between the local player and the
        /// mouse, which puts the world cursor where the mouse points on the ground; the entity
        /// picker sits on the cursor, so it picks what is under the mouse (Shift+OPEN_DATA_ADMIN,
        /// CALL_TARGET).
        /// </summary>
        public static void World(Transform localPlayer)
        {
            var cursor = GameObject.Find("Cursor");
            if (localPlayer == null || cursor == null)
            {
                return;
            }
            // the rig follows the focus; the camera in it shakes on shake_cam (CamShaker)
            var rig = Obj("CameraRig");
            rig.transform.rotation = Quaternion.Euler(60f, 0f, 0f);
            var camera = Obj("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.SetParent(rig.transform, false);
            Script(camera, "CamShaker");
            // its image effects: the fog of war and the shadow pass (a camera rendering the shadows
            // only, blended over the scene)
            camera.AddComponent<FOWEffect>();
            var shadows = Script(camera, "ShadowCameraPostPro");
            Set(shadows, "ShadowOverlayShader", Shader.Find("Hidden/ShadowOverlay"));
            Set(shadows, "ShadowCamera", Obj("ShadowCamera", camera.transform).AddComponent<Camera>());
            Set(shadows, "Intensity", 1f);
            // the focus' scripts read their fields in Awake
            var focus = Obj("Focus");
            focus.SetActive(false);
            focus.transform.SetParent(localPlayer, false);
            // the camera follows the focus before the focus reads the mouse through it
            var follow = Script(focus, "DisplacedFollowCamera");
            // 20 above and 20 / tan 60° behind: the middle of the view is the focus
            Set(follow, "displacement", new Vector3(0f, 20f, -11.547f));
            Set(follow, "displaceCamera", rig.transform);
            var center = Script(focus, "CenterBetweenObjAndMouse");
            Set(center, "obj", localPlayer.gameObject);
            Set(center, "cursor", cursor);
            Set(center, "cam", camera.AddComponent<Camera>());
            Set(center, "maxFocusDistanceFromObj", 5f);
            focus.SetActive(true);
            var picker = GameObject.Find("RaycastToEntity");
            if (picker != null)
            {
                picker.transform.SetParent(cursor.transform, false);
            }
        }

        /// <summary>
        /// The bot's scene: the services it drives (as the menu holds them, without the menu), the
        /// templates and sprites of the in-game interface its loader loads, and the Bot, on the
        /// stand-in's cluster "local" and server group "main".
        /// </summary>
        public static void Bot()
        {
            Script(Obj("ClientConfig"), "ClientConfig");
            var services = Obj("Services");
            var singletons = new Dictionary<string, Component>();
            foreach (var name in new[] {
                "PrilaRia.GameListener", "PrilaRia.Game", "Session", "NewSession", "InvokeManager",
                "AccountRestApi", "EmailRestApi", "ChallengesRestApi", "ProductsRestApi",
                "DataServicePing", "DataServiceServers", "DataServiceChallenges", "GlobalBalancing", "Items", "Skills",
                "UnityUISprites", "UnityUITemplates", "UnityUIConfigManager", "InputMode" })
            {
                singletons[name] = Script(Obj(name, services.transform), name);
            }
            if (singletons["InputMode"] != null)
            {
                Script(singletons["InputMode"].gameObject, "InputConfigReader");
            }
            Scenes.UiAssets(singletons["UnityUITemplates"], singletons["UnityUISprites"]);
            var loader = Script(Obj("Loader", services.transform), "Loader");
            Set(loader, "WorldScene", "World");
            Set(loader, "UiScene", "IngameUI");

            var bot = Script(Obj("Bot"), "Bot");
            Set(bot, "QualitySettingsExtension", ScriptableObject.CreateInstance(typeof(UKMessenger).Assembly.GetType("QualitySettingsExtension")));
            Set(bot, "SceneDisconnect", SceneBot);
            Set(bot, "ClusterId", "local");
            Set(bot, "ServerGroup", "main");
        }

        private static Text Txt(string name, Transform parent)
        {
            return Obj(name, parent).AddComponent<Text>();
        }
    }
}
