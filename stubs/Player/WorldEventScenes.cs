// Part of the start (stubs/Player): the scene objects of the world's events, which the scenes are
// not written to hold. The world gets the storm, the AFK watch in the tutorial, the opportunities
// (with their manager, the ones the client knows of and the player's body), the leaderboard pages,
// the clan and party members' positions, the body updates the stats window reads and the event
// schedule's texts; the in-game interface gets the server's popup with options, the window
// managers of the statistics, the character's stats, the opportunities and the exit menu (with
// their templates, the statistics page's with its leaderboard, the exit menu's with the language
// list, and the event schedule's), and the HUD's minimap (with the storm), world map (with the
// admin's map info), fog of war and marker arrows. The settings are in SettingsScenes.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneObjects;

namespace Player
{
    public static class WorldEventScenes
    {
        /// <summary>
        /// The opportunities the client knows of: those its keys, chat and quick shouts solve, and
        /// the one the stand-in server's map solves on entering its zone.
        /// </summary>
        public static readonly string[] Opportunities = {
            "opt_study_map", "opt_controls_screenshot", "opt_leaderboard", "opt_chat_quick_shout", "opt_chat_local",
            "opt_chat_clan", "opt_chat_global", "opt_chat_help", "opt_chat_whisper", "opt_enter_zone",
        };

        public static void World(Transform local)
        {
            foreach (var name in new[] { "SandStorm", "AfkManager", "DataServiceStatistics", "PositionTrackerManager", "DataServiceBodyUpdates" })
            {
                Script(Obj(name), name);
            }
            // the hints near markers and on entering zones follow the player's body
            var opportunities = Script(Obj("OpportunitiesEvents"), "OpportunitiesEvents");
            Set(opportunities, "LocalPlayer", local != null ? local.gameObject : null);
            var known = new List<UnityUIDataOpportunities.Entry>();
            foreach (var id in Opportunities)
            {
                known.Add(new UnityUIDataOpportunities.Entry { Id = id, Text = id });
            }
            Set(opportunities != null ? opportunities.GetComponent("OpportunitiesManager") : null, "Opportunities", known);
            var schedule = GameObject.Find("EventScheduleManager");
            if (schedule != null)
            {
                Set(Set(schedule.GetComponent("EventScheduleManager"), "LangEventSchedule", "INGAME_UI.EVENT_SCHEDULE"), "LangHelp", "HELP.EVENT_SCHEDULE");
            }
        }

        /// <summary>
        /// The server's popups with options: a button per option, made from the Option template.
        /// The console reports it as a popup.
        /// </summary>
        public static void IngameUI(Transform canvas)
        {
            var options = Obj("PopupOptions", canvas);
            var optionsScript = Script(options, "UnityUIPopupOptions");
            Set(optionsScript, "Title", Label("Title", options.transform));
            Set(optionsScript, "Textbox", Label("Text", options.transform));
            Set(optionsScript, "AreaButtons", Obj("Options", options.transform));
            Set(optionsScript, "ButtonTemplate", GameObject.MakePrefab(Btn("Option", null).gameObject));
            if (optionsScript != null)
            {
                Scenes.Popups.Add(options);
            }

            Set(Set(Script(Obj("ExitMenuWindowManager", canvas), "ExitMenuWindowManager"), "LangExitMenu", "INGAME_UI.EXIT_MENU"), "LangHelp", "HELP.EXIT_MENU");
            Set(Set(Script(Obj("OpportunityWindowManager", canvas), "OpportunityWindowManager"), "LangOpportunities", "INGAME_UI.OPPORTUNITIES"), "LangHelp", "HELP.OPPORTUNITIES");
            Set(Set(Script(Obj("StatsWindowManager", canvas), "StatsWindowManager"), "LangStatus", "INGAME_UI.STATUS"), "LangHelp", "HELP.STATUS");
            var statistics = Script(Obj("StatisticsWindowManager", canvas), "StatisticsWindowManager");
            Set(statistics, "LangStatistics", "INGAME_UI.STATISTICS");
            Set(statistics, "LangHelp", "HELP.STATISTICS");
            // one page: the clans' respect
            Set(statistics, "Tabs", new List<StatisticsWindowManager.Tab>
            {
                new StatisticsWindowManager.Tab { TemplateName = "ClanStatistic", TabTitle = "INGAME_UI.RESPECT", TabKey = "respect", PageKey = "Respect", IsActive = true },
            });
            SettingsScenes.IngameUI(canvas);
        }

        /// <summary>
        /// Adds the window contents of the statistics, the character's stats, the event schedule,
        /// the opportunities and the exit menu to UnityUITemplates, and the art to UnityUISprites: a
        /// blank fallback, the stand-in server's map and the languages' flags (each when it is in
        /// the build).
        /// </summary>
        public static void Menu(Component templates, Component sprites)
        {
            if (sprites != null)
            {
                Set(sprites, "Fallback", Blank("fallback", 8));
                ((UnityUISprites)sprites).Sprites.Add(Blank("minimap_stand_in", 512));
                // the flags of the languages (Translation.AvailableLanguages)
                foreach (var language in new[] { "de", "en", "br", "fr", "pl", "ru" })
                {
                    ((UnityUISprites)sprites).Sprites.Add(Blank(language, 32));
                }
            }
            if (templates == null)
            {
                return;
            }
            var list = ((UnityUITemplates)templates).Templates;

            var row = GameObject.MakePrefab(Obj("StatisticRow"));
            row.AddComponent<RectTransform>();
            var item = Script(row, "UnityUIClanStatisticListItem");
            foreach (var field in new[] { "Rank", "Name", "Score" })
            {
                Set(item, field, Label(field, row.transform));
            }
            Set(item, "Backgrounds", new[] { row.AddComponent<Image>() });
            var statistic = Template("ClanStatistic", "UnityUIClanStatistic", list);
            foreach (var field in new[] { "Title", "ClanTitle", "OwnRank", "OwnName", "OwnScore", "LastUpdateTime" })
            {
                Set(statistic, field, Label(field, statistic.transform));
            }
            var table = Script(Obj("List", statistic.transform), "UnityUIClanStatisticList");
            Set(table, "ContentRect", Obj("Content", table.transform).GetComponent<RectTransform>());
            Set(table, "ContentTemplate", row);
            Set(statistic, "ContainerClanStatistic", table);
            // the leaderboard of the page: a row per entry its model loads
            var leaderboard = Obj("Leaderboard", statistic.transform);
            var controller = Script(leaderboard, "LeaderboardController");
            Set(controller, "model", Set(Script(leaderboard, "LeaderboardModel"), "Page", "Respect"));
            Set(controller, "leaderboardContainer", Obj("Rows", leaderboard.transform).GetComponent<RectTransform>());
            var leaderboardRow = GameObject.MakePrefab(Obj("LeaderboardRow"));
            var rowScript = Script(leaderboardRow, "LeaderboardRow");
            foreach (var text in new[] { "positionText", "nameText", "scoreText" })
            {
                Set(rowScript, text, Obj(text, leaderboardRow.transform).AddComponent<Text>());
            }
            Set(rowScript, "background", leaderboardRow.AddComponent<Image>());
            Set(rowScript, "evenColor", Color.white);
            Set(rowScript, "oddColor", new Color(1f, 1f, 1f, 0.667f));
            Set(controller, "rowPrefab", rowScript);

            var stats = Template("Stats", "UnityUIStats", list);
            foreach (var field in typeof(UnityUIStats).GetFields())
            {
                if (field.FieldType == typeof(TMPro.TextMeshProUGUI))
                {
                    field.SetValue(stats, Label(field.Name, stats.transform));
                }
                else if (field.Name.StartsWith("Lang"))
                {
                    // LangRunSpeed: INGAME_UI.RUN_SPEED
                    field.SetValue(stats, "INGAME_UI." + System.Text.RegularExpressions.Regex.Replace(field.Name.Substring(4), "(?<=.)([A-Z])", "_$1").ToUpperInvariant());
                }
            }
            Set(stats, "StatusExperience", Obj("StatusExperience", stats.transform).AddComponent<Scrollbar>());

            // the event schedule: a row per event (icon, time, texts) or per day
            var eventRow = GameObject.MakePrefab(Obj("EventRow"));
            eventRow.AddComponent<RectTransform>();
            var eventEntry = Script(eventRow, "UnityUIEventScheduleEntry");
            Set(eventEntry, "Icon", Obj("Icon", eventRow.transform).AddComponent<Image>());
            foreach (var field in new[] { "Time", "TextLong", "TextShort", "PositionText" })
            {
                Set(eventEntry, field, Label(field, eventRow.transform));
            }
            Set(eventEntry, "DefaultColor", Color.white);
            Set(eventEntry, "Backgrounds", new[] { eventRow.AddComponent<Image>() });
            var schedule = Template("EventSchedule", "UnityUIEventSchedule", list);
            var events = Script(Obj("List", schedule.transform), "UnityUIEventScheduleList");
            Set(events, "ContentRect", Obj("Content", events.transform).GetComponent<RectTransform>());
            Set(events, "ContentTemplate", eventRow);
            Set(schedule, "EventList", events);

            // the opportunities: tracked, other and completed, each entry with its (un)track button
            var opportunity = Template("Opportunity", "UnityUIOpportunity", list);
            foreach (var part in new[] { "Tracked", "Other", "Completed" })
            {
                Set(opportunity, "EntryContainer" + part, Obj(part, opportunity.transform).transform);
                var entry = GameObject.MakePrefab(Obj("Opportunity" + part));
                entry.AddComponent<RectTransform>();
                var entryScript = Script(entry, "UnityUIOpportunityEntryHUD");
                Set(entryScript, "Status", Obj("Status", entry.transform).AddComponent<Image>());
                Set(entryScript, "Description", Label("Description", entry.transform));
                Btn("Track", entry.transform);
                Set(opportunity, "Entry" + part + "Template", entry);
            }

            var exit = Template("ExitMenuSettings", "UnityUIExitMenuSettings", list);
            foreach (var button in new[] { "Controls", "Audio", "Quit" })
            {
                Set(exit, button, Btn(button, exit.transform));
            }
            SettingsScenes.LanguageList(exit.transform);
        }

        /// <summary>
        /// A window content named name (with its UnityUIProperties) holding the script (or none:
        /// its RectTransform).
        /// </summary>
        internal static Component Template(string name, string script, List<GameObject> templates)
        {
            var go = GameObject.MakePrefab(Obj(name));
            go.AddComponent<RectTransform>();
            Script(go, "UnityUIProperties");
            templates.Add(go);
            return script != null ? Script(go, script) : go.transform;
        }
    
        /// <summary>
        /// The HUD's maps as the scene holds them (UnityUIGameInterface.Map and WorldMap): the
        /// minimap (shown) with its zoom buttons, coordinates and markers, the world map (folded
        /// away) with its layers, markers, the player's marker and ping and the admin's map info,
        /// the fog of war over both, the map pings, and the marker arrows of the zergs and of the
        /// events at the screen's edge. Sprites hold the map art: a blank fallback and the stand-in
        /// server's map.
        /// </summary>
        public static void Maps(Component hud)
        {
            var gameInterface = hud as UnityUIGameInterface;
            if (gameInterface == null || gameInterface.Map == null || gameInterface.WorldMap == null)
            {
                return;
            }
            var ui = hud.transform;
            var global = gameInterface.Global;
            var player = gameInterface.LocalPlayer;

            var fogGo = Obj("FoW", ui);
            var fog = Script(fogGo, "UnityUIFoW");
            Set(fog, "Global", global);
            Set(fog, "Player", player);

            var minimap = gameInterface.Map;
            var map = minimap.transform;
            Set(fog, "FoWMinimapImage", Obj("FoWMinimap", map).AddComponent<RawImage>());
            minimap.gameObject.AddComponent<Image>();
            Set(minimap, "Global", global);
            Set(minimap, "Player", player);
            Set(minimap, "FogOfWar", fog);
            Set(minimap, "zoneName", Label("ZoneName", ui));
            var coordinates = Label("Coordinates", ui);
            Set(Set(Script(coordinates.gameObject, "UITranslateText"), "Group", "HUD"), "TranslationKey", "COORDINATES");
            Set(minimap, "coordinates", coordinates);
            Set(minimap, "ButtonZoomIn", Btn("ZoomIn", ui));
            Set(minimap, "ButtonZoomOut", Btn("ZoomOut", ui));
            var markerStatic = GameObject.MakePrefab(Obj("MarkerStatic"));
            markerStatic.AddComponent<RectTransform>();
            var staticScript = Script(markerStatic, "UnityUIMapMarkerStatic");
            foreach (var image in new[] { "Icon", "Direction", "BlinkAnimation" })
            {
                Set(staticScript, image, Obj(image, markerStatic.transform).AddComponent<Image>());
            }
            Set(minimap, "MarkerStatic", markerStatic);
            Set(minimap, "MarkerRespawn", Marker("MarkerRespawn"));
            var dynamic = minimap.MarkerDynamic;
            var dynamicScript = dynamic.GetComponent<UnityUIMapMarker>();
            if (dynamicScript != null)
            {
                Set(dynamicScript, "Icon", Obj("Icon", dynamic.transform).AddComponent<Image>());
                Set(dynamicScript, "Marker", new[]
                {
                    new UnityUIMapMarker.MarkerType { Name = "Self", Icon = "icon-minimap-player", Type = UnityUIDataCharacter.DataCharacterType.Self },
                    new UnityUIMapMarker.MarkerType { Name = "Party", Icon = "icon-minimap-party", Type = UnityUIDataCharacter.DataCharacterType.Party },
                    new UnityUIMapMarker.MarkerType { Name = "Clan", Icon = "icon-minimap-clan", Type = UnityUIDataCharacter.DataCharacterType.Clan },
                    new UnityUIMapMarker.MarkerType { Name = "Mob", Icon = "icon-minimap-mob", Type = UnityUIDataCharacter.DataCharacterType.Mob },
                });
                Set(dynamicScript, "FallbackIcon", "icon-minimap-other");
            }
            // the storm over the minimap: its safe zone, in the map's texture space, for the shaders
            var storm = Script(Obj("Storm", map), "UnityUIStorm");
            Set(storm, "Global", global);
            Set(storm, "FogImage", storm != null ? storm.gameObject.AddComponent<RawImage>() : null);
            minimap.gameObject.SetActive(true);

            var worldMap = gameInterface.WorldMap;
            var world = worldMap.transform;
            Set(fog, "FoWWorldmapImage", Obj("FoWWorldmap", world).AddComponent<RawImage>());
            Set(worldMap, "Global", global);
            Set(worldMap, "Player", player);
            Set(worldMap, "FogOfWar", fog);
            var border = Obj("MapBorder", world).GetComponent<RectTransform>();
            var container = Obj("MapContainer", border).GetComponent<RectTransform>();
            Set(worldMap, "MapBorder", border);
            Set(worldMap, "MapContainer", container);
            foreach (var image in new[] { "MapImage", "BulkImage", "IngredientsImage", "PigmentsImage" })
            {
                Set(worldMap, image, Obj(image, container).AddComponent<Image>());
            }
            var markers = Obj("Markers", container).transform;
            Set(worldMap, "MarkerContainer", markers);
            var marker = GameObject.MakePrefab(Obj("WorldMapMarker"));
            marker.AddComponent<RectTransform>();
            var markerScript = Script(marker, "UnityUIWorldMapMarkerStatic");
            Set(markerScript, "MarkerImage", Obj("Image", marker.transform).AddComponent<Image>());
            Set(markerScript, "MarkerText", Obj("Text", marker.transform).AddComponent<Text>());
            Set(markerScript, "BlinkAnimation", Obj("Blink", marker.transform).AddComponent<Image>());
            Set(worldMap, "Marker", marker);
            Set(worldMap, "MarkerPlayer", Marker("MarkerPlayer"));
            Set(worldMap, "MarkerRespawn", Marker("MarkerRespawn"));
            var ping = Marker("PlayerPing");
            var pingScript = Script(ping, "UnityUIMarkerPing");
            Set(pingScript, "ImageBlink", Obj("Blink", ping.transform).AddComponent<Image>());
            Set(pingScript, "AnimationPing", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            Set(worldMap, "PlayerPing", ping);
            Set(worldMap, "MapScrollbar", Obj("Scrollbar", world).AddComponent<Scrollbar>());
            // the positions and the admin's teleport: shown in development builds and to admin
            // characters
            var infoGo = Obj("MapInfo", world);
            var shown = Script(infoGo, "ActiveInVersion");
            Set(Set(shown, "InDev", true), "InAdminCharacter", true);
            var info = Script(infoGo, "UnityUIMapInfo");
            Set(info, "WorldMap", worldMap);
            Set(info, "Player", player);
            Set(info, "MapContainer", container);
            Set(info, "PlayerPosition", Obj("PlayerPosition", world).AddComponent<Text>());
            Set(info, "CursorPosition", Obj("CursorPosition", world).AddComponent<Text>());

            // a ping on the maps: a growing, fading image
            var mapPing = Marker("Ping");
            mapPing.AddComponent<Image>();
            Set(Script(mapPing, "UnityUIPing"), "ScaleCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            Set(mapPing.GetComponent<UnityUIPing>(), "AlphaCurve", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f)));
            Set(hud, "PingMarker", mapPing);
            var zergPing = Marker("ZergPing");
            var zergPingScript = Script(zergPing, "UnityUIZergPing");
            Set(zergPingScript, "Rect", zergPing.GetComponent<RectTransform>());
            Set(zergPingScript, "Icon", Obj("Icon", zergPing.transform).GetComponent<RectTransform>());
            Set(zergPingScript, "Canvas", zergPing.AddComponent<CanvasGroup>());
            Set(zergPingScript, "FadeIn", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f)));
            Set(zergPingScript, "FadeOut", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f)));
            Set(hud, "ZergPingMarker", zergPing);

            // the arrows at the screen's edge toward the zergs and toward the events' markers,
            // placed from the HUD's middle (which sits half the screen right of and below its
            // top left corner)
            foreach (var provider in new[] { "Zerg", "Event" })
            {
                var arrowsGo = Obj(provider + "HUD", ui);
                arrowsGo.transform.localPosition = new Vector3(Screen.width / 2f, -Screen.height / 2f, 0f);
                var arrows = Script(arrowsGo, "UnityUIMarkerHUD");
                Set(arrows, "Player", player);
                Set(arrows, "UseZergProvider", provider == "Zerg");
                Set(arrows, "ValidMarkerImage", provider == "Zerg" ? null : "icon-map-event");
                var arrow = Marker(provider + "Arrow");
                var arrowScript = Script(arrow, "UnityUIZergMarker");
                Set(arrowScript, "Arrow", arrow.AddComponent<Image>());
                Set(arrowScript, "Icon", Obj("Icon", arrow.transform).AddComponent<Image>());
                Set(arrowScript, "Canvas", arrow.AddComponent<CanvasGroup>());
                Set(arrowScript, "ColorGradient", new Gradient());
                Set(arrows, "MarkerPrefab", arrow);
            }
            SettingsScenes.Hud(ui, gameInterface.OpportunitiesHUD, worldMap);
        }

        /// <summary>
        /// A blank prefab of a map's marker.
        /// </summary>
        private static GameObject Marker(string name)
        {
            var go = GameObject.MakePrefab(Obj(name));
            go.AddComponent<RectTransform>();
            return go;
        }

        /// <summary>
        /// A blank square sprite of that name and size.
        /// </summary>
        private static Sprite Blank(string name, int size)
        {
            var sprite = Sprite.Create(new Texture2D(size, size), new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }
}
