using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using TalGameCommon.Utils;
using UnityEngine;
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

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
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
            int port = FreePort();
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
    }
}
