using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using TMPro;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// J44–J48, the settings: each is changed through the first commit's components, then a
    /// "restart" (every object gone, fresh ones reading Storage and PlayerPrefs again) shows it came
    /// back.
    /// </summary>
    [Collection("engine")]
    public class SettingsTests
    {
        static void FreshEngine()
        {
            PlayerLoop.Reset();
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            PlayerPrefs.Reload();
        }

        static void Restart()
        {
            PlayerLoop.Reset();
            PlayerPrefs.Reload();
        }

        static string ShippedStreamingAssets([CallerFilePath] string testFile = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(testFile), "..", "..", "src", "StreamingAssets"));
        }

        static void StepUntil(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "timed out");
                PlayerLoop.Step(0.02f);
                Thread.Sleep(5);
            }
        }

        /// <summary>The language setup of the first scene: ClientConfig and Translation, loading at start.</summary>
        static Translation CreateTranslation(int port)
        {
            new GameObject("ClientConfig").AddComponent<ClientConfig>().UrlTranslations =
                "http://127.0.0.1:" + port + "/translations/_BRANCH_/lang__LANG_.json";
            var go = new GameObject("Translation");
            go.SetActive(false);
            var translation = go.AddComponent<Translation>();
            translation.IsDorkDork = false;
            translation.DontSaveMissing = true;
            go.SetActive(true);
            return translation;
        }

        /// <summary>The HUD's config manager as the scene holds it (its two config layers serialized empty).</summary>
        static UnityUIConfigManager CreateConfigManager()
        {
            var manager = new GameObject("UnityUIConfigManager").AddComponent<UnityUIConfigManager>();
            manager.ConfigDefault = new UnityUIConfigManager.UIConfig();
            manager.ConfigCustom = new UnityUIConfigManager.UIConfig();
            return manager;
        }

        static GameObject CreateFoldablePanel(string configName)
        {
            var panel = new GameObject("OpportunityHud");
            var fold = new GameObject("FoldButton").AddComponent<UnityUIToggleConfig>();
            fold.ToggleObject = panel;
            fold.ConfigName = configName;
            return panel;
        }

        [Fact]
        public void J48_HudFoldIsSavedInUiConfigAndComesBackAfterRestart()
        {
            FreshEngine();
            CreateConfigManager();
            var panel = CreateFoldablePanel("opportunity.hud.fold");
            PlayerLoop.Step(0.02f);
            Assert.True(panel.activeSelf);

            UnityEngine.Object.FindObjectOfType<UnityUIToggleConfig>().Toggle();
            Assert.False(panel.activeSelf);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "storage", "ui.config")));

            Restart();
            var manager = CreateConfigManager();
            panel = CreateFoldablePanel("opportunity.hud.fold");
            PlayerLoop.Step(0.02f);
            Assert.False(panel.activeSelf);
            Assert.False(manager.GetCustomBool("worldmapinfo.hud.materials.visible", true));
        }

        [Fact]
        public void J47_LanguageIsDownloadedStoredAndComesBackOfflineAfterRestart()
        {
            FreshEngine();
            Application.streamingAssetsPath = ShippedStreamingAssets();
            int port = GameServerTests.FreePort();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            new Thread(() =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext ctx;
                    try
                    {
                        ctx = server.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    // the served French file lacks MENU.SEASON, which then keeps its English fallback
                    var body = Encoding.UTF8.GetBytes(ctx.Request.Url.AbsolutePath.EndsWith("/lang_fr.json")
                        ? "[{\"key\": \"YES\", \"text\": \"Oui (serveur)\", \"group\": \"INGAME_UI\", \"context\": \"\", \"max_len\": \"0\"}]"
                        : "");
                    ctx.Response.StatusCode = body.Length > 0 ? 200 : 404;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();

            var translation = CreateTranslation(port);
            translation.DontDownload = true;
            StepUntil(() => translation.CurrentLanguage == "en");
            string announced = null;
            UKMessenger.AddListener<string>("translation.language", translation.gameObject, lang => announced = lang);
            translation.DontDownload = false;
            var row = new GameObject("LanguageRow").AddComponent<UnityUISelectLanguageListItem>();
            row.Entry = new UnityUISelectLanguageList.Entry { Id = "fr", Name = "fr" };
            row.Select();
            StepUntil(() => announced == "fr");
            Assert.Equal("Oui (serveur)", Tr._("INGAME_UI.YES"));
            Assert.Equal("Season", Tr._("MENU.SEASON"));
            server.Stop();

            Restart();
            CreateTranslation(port);  // nothing answers now: the stored copy is used
            StepUntil(() => Translation.Instance.CurrentLanguage == "fr" && Tr._("INGAME_UI.YES") == "Oui (serveur)");
            Assert.Equal("fr", Storage.Instance.LoadText("lang.config"));
        }

        [Fact]
        public void J46_UiWidthFollowsTheScreenResolution()
        {
            FreshEngine();
            Screen.SetResolution(1024, 768, false);
            var scale = new GameObject("Sidebar", typeof(RectTransform)).AddComponent<UnityUIResolutionScale>();
            PlayerLoop.Step(0.02f);
            Assert.Equal(600f, scale.rect.sizeDelta.x);

            Screen.SetResolution(1920, 1080, true);
            PlayerLoop.Step(0.02f);
            Assert.Equal(700f, scale.rect.sizeDelta.x);
        }
    
        /// <summary>The audio settings as the scenes hold them: AudioManager on its mixer, the settings panel with its widgets (sliders in percent).</summary>
        static UnityUIAudio CreateAudioSettings(AudioMixer mixer)
        {
            var manager = new GameObject("AudioManager").AddComponent<AudioManager>();
            manager.Mixer = mixer;
            manager.MixerVolumeRangeCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            var panel = new GameObject("AudioSettings");
            var ui = new GameObject("Audio").AddComponent<UnityUIAudio>();
            ui.transform.SetParent(panel.transform);
            foreach (var field in typeof(UnityUIAudio).GetFields())
            {
                if (field.FieldType == typeof(Slider))
                {
                    var slider = new GameObject(field.Name, typeof(RectTransform)).AddComponent<Slider>();
                    slider.maxValue = 100f;
                    field.SetValue(ui, slider);
                }
                else if (field.FieldType == typeof(Toggle) || field.FieldType == typeof(TextMeshProUGUI))
                {
                    field.SetValue(ui, new GameObject(field.Name, typeof(RectTransform)).AddComponent(field.FieldType));
                }
            }
            return ui;
        }

        static float Db(AudioMixer mixer, string parameter)
        {
            float db;
            Assert.True(mixer.GetFloat(parameter, out db));
            return db;
        }

        [Fact]
        public void J44_MusicVolumeGoesToTheMixerIsSavedAndComesBackAfterRestart()
        {
            FreshEngine();
            var mixer = Resources.Load<AudioMixer>("Mixer");
            var ui = CreateAudioSettings(mixer);
            PlayerLoop.Step(0.02f);
            Assert.Equal(-10f, Db(mixer, "musicVol"), 3);

            ui.MusicVolumeSlider.value = 40f;
            Assert.Equal(-80f + 0.352f * 70f, Db(mixer, "musicVol"), 3);   // the ease curve at 0.4 is 0.352
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "storage", "audio.config")));

            Restart();
            mixer = Resources.Load<AudioMixer>("MixerAfterRestart");
            ui = CreateAudioSettings(mixer);
            PlayerLoop.Step(0.02f);
            Assert.Equal(-80f + 0.352f * 70f, Db(mixer, "musicVol"), 3);
            Assert.Equal(40f, ui.MusicVolumeSlider.value, 3);
        }

        [Fact]
        public void J44_MasterScalesAChannelBeforeTheCurveAndAMutedChannelIsSilent()
        {
            FreshEngine();
            var mixer = Resources.Load<AudioMixer>("Mixer");
            CreateAudioSettings(mixer);
            AudioManager.Instance.ApplyVolumeConfig(new AudioWindowManager.AudioConfig
            {
                master = 0.5f, music = 0.5f, sound = 1f, isOff_sound = true, ambience = 1f, combat = 1f, voice = 1f,
            });
            // 0.5 * 0.5 = 0.25 on the ease curve gives 0.15625, not the 0.5 of an unscaled channel
            Assert.Equal(-80f + 0.15625f * 70f, Db(mixer, "musicVol"), 3);
            Assert.Equal(-80f, Db(mixer, "sfxVol"), 3);
        }

        /// <summary>The input object of the first scene (InputConfigReader binds defaults, then the stored config).</summary>
        static void CreateInput()
        {
            new GameObject("Input").AddComponent<InputConfigReader>();
        }

        /// <summary>The controls window with one row (start, abort, label, mouse capture) per key.</summary>
        static UnityUIControls CreateControls(params InputManager.Button[] keys)
        {
            var window = new GameObject("ControlsWindow");
            var controls = new GameObject("Controls").AddComponent<UnityUIControls>();
            controls.transform.SetParent(window.transform);
            foreach (var key in keys)
            {
                var link = new GameObject(key.ToString()).AddComponent<UnityUIControlsButtonLink>();
                link.transform.SetParent(controls.transform);
                link.Controls = controls;
                link.Key = key;
                link.Button = new GameObject("Start").AddComponent<Button>();
                link.ButtonAbort = new GameObject("Abort").AddComponent<Button>();
                link.Active = new GameObject("Capture").AddComponent<Button>();
                link.Text = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            }
            return controls;
        }

        [Fact]
        public void J45_RebindIsSavedFreesTheKeyFromItsOtherActionAndComesBackAfterRestart()
        {
            FreshEngine();
            Input.ResetAll();
            CreateInput();
            var controls = CreateControls(InputManager.Button.USE, InputManager.Button.OPEN_JUDGEMENT);
            PlayerLoop.Step(0.02f);
            bool changed = false;
            UKMessenger.AddListener("keybindings.changed", controls.gameObject, () => changed = true);

            controls.GetComponentInChildren<UnityUIControlsButtonLink>().Button.onClick.Invoke();   // USE's row
            Input.SetKey(KeyCode.G, true);   // G is OPEN_JUDGEMENT's default key
            PlayerLoop.Step(0.02f);
            Input.SetKey(KeyCode.G, false);
            PlayerLoop.Step(0.02f);
            Assert.True(changed);
            Assert.Equal(KeyCode.G, InputManager.Instance.GetKeyCode(InputManager.Button.USE));
            Assert.Equal(KeyCode.None, InputManager.Instance.GetKeyCode(InputManager.Button.OPEN_JUDGEMENT));

            Restart();
            CreateInput();
            PlayerLoop.Step(0.02f);
            Assert.Equal(KeyCode.G, InputManager.Instance.GetKeyCode(InputManager.Button.USE));
            Assert.Equal(KeyCode.None, InputManager.Instance.GetKeyCode(InputManager.Button.OPEN_JUDGEMENT));
        }

    }
}
