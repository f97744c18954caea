// Part of the start (stubs/Player): the settings, which the scenes are not written to hold. The
// menu's services get the audio and controls window managers, the HUD's config manager and the
// session's stats (all outlive the game), the audio manager its volume curve, and
// UnityUITemplates the audio settings, the controls (a row per key, the camera lock) and the clan
// prompt with its "don't show again" toggle; the exit menu gets the language list, the in-game
// interface the clan prompt's opener, and the HUD the folds of the opportunities and of the world
// map's layers, with a toggle per layer.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneObjects;

namespace Player
{
    public static class SettingsScenes
    {
        /// <summary>
        /// The world map's layers: the config name of each (UnityUIConfigManager) and the world
        /// map's method that shows it, with the marker image it hides (ToggleMarkerTypeVisibility)
        /// or none (the method takes the toggle's value).
        /// </summary>
        private static readonly string[,] MapLayers = {
            { "materials", "SetBulkMap", null }, { "ingredients", "SetIngredientsMap", null }, { "pigments", "SetPigmentsMap", null },
            { "textmarker", "SetMarkerTextVisibility", null },
            { "party", "ToggleMarkerTypeVisibility", "icon-minimap-party" }, { "clan", "ToggleMarkerTypeVisibility", "icon-minimap-clan" },
            { "mobs", "ToggleMarkerTypeVisibility", "icon-minimap-mob" }, { "mobcamp", "ToggleMarkerTypeVisibility", "icon-map-mob" },
            { "resource", "ToggleMarkerTypeVisibility", "icon-map-res" }, { "settlement", "ToggleMarkerTypeVisibility", "icon-map-settlement-center" },
            { "meteor", "ToggleMarkerTypeVisibility", "icon-map-meteor" }, { "caravan", "ToggleMarkerTypeVisibility", "icon-caravan" },
            { "donations", "ToggleMarkerTypeVisibility", "icon-map-donations" }, { "debris", "ToggleMarkerTypeVisibility", "icon-unlock-debris" },
            { "poi", "ToggleMarkerTypeVisibility", "icon-map-poi" },
        };

        public static void Menu(Transform services, Component templates, Component audioManager)
        {
            // a slider's share of the mixer's range (AudioManager.MixerVolumeRange), eased at both ends
            Set(audioManager, "MixerVolumeRangeCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            Script(Obj("SessionStats", services), "SessionStats");
            Script(Obj("UnityUIConfigManager", services), "UnityUIConfigManager");
            Set(Set(Script(Obj("AudioWindowManager", services), "AudioWindowManager"), "LangAudioSettings", "INGAME_UI.AUDIO_SETTINGS"), "LangHelp", "HELP.AUDIO_SETTINGS");
            var controls = Set(Set(Script(Obj("ControlsWindowManager", services), "ControlsWindowManager"), "LangControls", "INGAME_UI.CONTROLS"), "LangHelp", "HELP.CONTROLS");
            if (templates == null)
            {
                return;
            }
            var list = ((UnityUITemplates)templates).Templates;

            // a slider (in percent) and an on toggle per channel, each with its text
            var audio = WorldEventScenes.Template("AudioSettings", "UnityUIAudio", list);
            foreach (var channel in new[] { "Master", "Music", "Ambience", "Sound", "Combat", "Voice" })
            {
                var slider = Obj(channel + "VolumeSlider", audio.transform).AddComponent<Slider>();
                slider.maxValue = 100f;
                slider.wholeNumbers = true;
                Set(audio, channel + "VolumeSlider", slider);
                Set(audio, channel + "VolumeSliderText", Label(channel + "VolumeSliderText", audio.transform));
                var toggle = Obj(channel + "VolumeToggle", audio.transform).AddComponent<Toggle>();
                toggle.isOn = true;
                Set(audio, channel + "VolumeToggle", toggle);
                Set(audio, channel + "VolumeToggleText", Label(channel + "VolumeToggleText", toggle.transform, channel));
            }

            // a row per key: its button (showing the key) starts the capture, Abort ends it,
            // Capture binds the left mouse button (only the left-click key takes it)
            var keys = WorldEventScenes.Template("Controls", "UnityUIControls", list);
            Set(keys, "ColorDefault", Color.white);
            Set(keys, "ColorReady", Color.yellow);
            Set(keys, "ColorFailure", Color.red);
            Script(keys.gameObject, "UnityUIResolutionScale");
            foreach (InputManager.Button key in Enum.GetValues(typeof(InputManager.Button)))
            {
                if (key == InputManager.Button.RESPAWN_UNUSED || key.ToString().StartsWith("EMOTE_NUMBER_"))
                {
                    continue;
                }
                var row = Obj("Key_" + key, keys.transform);
                var start = Btn(key.ToString(), row.transform);
                var link = Script(row, "UnityUIControlsButtonLink");
                Set(link, "Controls", keys);
                Set(link, "Key", key);
                Set(link, "Button", start);
                Set(link, "Text", start.GetComponentInChildren<TMPro.TextMeshProUGUI>(true));
                Set(link, "ButtonAbort", Btn("Abort", row.transform));
                Set(link, "Active", Btn("Capture", row.transform));
                Set(link, "IsLMBForbidden", key != InputManager.Button.SKILL_NUMBER_0_OR_ACK_CASTING);
            }
            OnClick(Btn("Reset", keys.transform), keys, "Reset");
            var cameraLock = Obj("CameraLock", keys.transform).AddComponent<Toggle>();
            Label("Label", cameraLock.transform, "Camera lock");
            OnValueChanged(cameraLock, controls, "SetCameraLock");

            // the prompt to join a clan (TriggerAutoJoinClan): the clan finder, and a toggle to
            // not show it again
            var prompt = WorldEventScenes.Template("ClanAutoJoin", null, list);
            Set(Script(Label("Text", prompt.transform).gameObject, "UITranslateText"), "TranslationKey", "INGAME_UI.CLAN_AUTO_JOIN");
            var finder = Btn("ClanFinder", prompt.transform);
            OnClick(finder, Set(Script(finder.gameObject, "UnityUICreateClan"), "Mode", "CLAN_FINDER"), "Create");
            var dontShow = Obj("DontShowAgain", prompt.transform);
            Label("Label", dontShow.transform, "Don't show again");
            Set(Script(dontShow, "UIToggelPlayerPref"), "Key", "dont_show_autojoin");
        }

        /// <summary>
        /// The languages to choose from in the exit menu: a row per language, whose button (showing
        /// the language) selects it.
        /// </summary>
        public static void LanguageList(Transform exit)
        {
            var row = GameObject.MakePrefab(Obj("LanguageRow"));
            row.AddComponent<RectTransform>();
            var item = Script(row, "UnityUISelectLanguageListItem");
            var select = Btn("Select", row.transform);
            Set(item, "ButtonSelect", select);
            Set(item, "TextSelect", select.GetComponentInChildren<TMPro.TextMeshProUGUI>(true));
            Set(item, "TextName", Label("Name", select.transform));
            Set(item, "ImageFlag", Obj("Flag", row.transform).AddComponent<Image>());
            Set(item, "Backgrounds", new[] { row.AddComponent<Image>() });
            Set(item, "LangActive", "MENU.ACTIVE");
            Set(item, "LangSelect", "MENU.SELECT");
            OnClick(select, item, "Select");
            var languages = Script(Obj("Languages", exit), "UnityUISelectLanguageList");
            Set(languages, "ContentRect", Obj("Content", languages.transform).GetComponent<RectTransform>());
            Set(languages, "ContentTemplate", row);
        }

        /// <summary>
        /// Opens the clan prompt on TriggerAutoJoinClan's message.
        /// </summary>
        public static void IngameUI(Transform canvas)
        {
            var prompt = Script(Obj("ClanAutoJoinPrompt", canvas), "OpenWindowOnClientCustomMessage");
            Set(prompt, "LangWindowTitle", "INGAME_UI.CLAN_AUTO_JOIN_TITLE");
            Set(prompt, "LangHelp", "HELP.CLAN_AUTO_JOIN");
            Set(prompt, "Template", "ClanAutoJoin");
            Set(prompt, "MessengerMessage", "clan_auto_join_popup");
        }

        /// <summary>
        /// The HUD's folds (a button each) of the tracked opportunities and of the world map's
        /// layers, and a toggle per layer, kept by UnityUIConfigManager.
        /// </summary>
        public static void Hud(Transform ui, Component opportunities, Component worldMap)
        {
            if (opportunities != null)
            {
                Fold("OpportunitiesFold", ui, ((UnityUIOpportunitiesHUD)opportunities).OpportunityList.gameObject, "opportunity.hud.fold");
            }
            var layers = Obj("Layers", worldMap.transform);
            Fold("LayersFold", worldMap.transform, layers, "worldmapinfo.hud.fold");
            for (int i = 0; i < MapLayers.GetLength(0); ++i)
            {
                var toggle = Obj("Layer_" + MapLayers[i, 0], layers.transform).AddComponent<Toggle>();
                toggle.isOn = true;
                Label("Label", toggle.transform, MapLayers[i, 0]);
                var config = Script(toggle.gameObject, "UnityUIToggleConfig");
                Set(config, "ToggleObject", toggle.gameObject);
                Set(config, "ConfigName", "worldmapinfo.hud." + MapLayers[i, 0] + ".visible");
                OnValueChanged(toggle, config, "Toggle");
                OnValueChanged(toggle, worldMap, MapLayers[i, 1], MapLayers[i, 2]);
            }
        }

        private static void Fold(string name, Transform parent, GameObject panel, string configName)
        {
            var button = Btn(name, parent);
            var config = Script(button.gameObject, "UnityUIToggleConfig");
            Set(config, "ToggleObject", panel);
            Set(config, "ConfigName", configName);
            OnClick(button, config, "Toggle");
        }
    }
}
