using System;
using System.IO;
using System.Linq;
using Server;
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Client.Tests.GameServerTests;

namespace Client.Tests
{
    /// <summary>
    /// The settings, in stubs/Player's scenes against both halves of the server stand-in:
    /// each is changed through the player's console lines as a user would, then a "restart" (every
    /// object gone as the engine quits, the start booted anew, reading Storage and PlayerPrefs
    /// again) shows it came back.
    /// </summary>
    [Collection("engine")]
    public class SettingsTests : StartFixture
    {

        public SettingsTests()
        {
            PlayerPrefs.Reload();
        }

        /// <summary>
        /// The player quits (every object is disabled and destroyed) and starts the client again.
        /// </summary>
        private void Restart()
        {
            PlayerLoop.Reset();
            Input.ResetAll();
            PlayerPrefs.Reload();
            StartTests.Boot(rest);
        }

        /// <summary>
        /// Gives the lines to the player's console and runs until it has carried them out; a line
        /// waits 0.2 s after the one before, as a window that opens starts before a user acts in it.
        /// </summary>
        internal static void Enter(params string[] lines)
        {
            foreach (var line in lines)
            {
                Player.Terminal.Lines.Enqueue(line);
                Player.Terminal.Lines.Enqueue("wait 0.2");
            }
            Assert.True(RunUntil(() => Player.Terminal.Lines.IsEmpty));
            RunUntil(() => false, 0.3);
        }

        private static float Db(string parameter)
        {
            float db;
            Assert.True(AudioManager.Instance.Mixer.GetFloat(parameter, out db));
            return db;
        }

        private static bool Stored(string file)
        {
            return File.Exists(Path.Combine(Application.persistentDataPath, "storage", file));
        }

        [Fact]
        public void MusicVolumeFromTheExitMenusAudioGoesToTheMixerIsSavedAndComesBackAfterRestart()
        {
            StartTests.BootAndJoin(rest, "listener", "Ears");
            // the scene's curve puts a full volume at the top of the mixer's range
            Assert.Equal(-10f, Db("musicVol"), 3);

            Enter("key Escape", "click Audio", "slide MusicVolumeSlider 40");

            Assert.Equal(-80f + 0.352f * 70f, Db("musicVol"), 3);   // the ease curve at 0.4 is 0.352
            Assert.Equal("40%", UnityEngine.Object.FindObjectOfType<UnityUIAudio>().MusicVolumeSliderText.text);
            Assert.True(Stored("audio.config"));

            Restart();
            Assert.Equal(-80f + 0.352f * 70f, Db("musicVol"), 3);
        }

        [Fact]
        public void MasterScalesAChannelBeforeTheCurveAndAMutedChannelIsSilent()
        {
            StartTests.Boot(rest);
            AudioManager.Instance.ApplyVolumeConfig(new AudioWindowManager.AudioConfig
            {
                master = 0.5f, music = 0.5f, sound = 1f, isOff_sound = true, ambience = 1f, combat = 1f, voice = 1f,
            });
            // 0.5 * 0.5 = 0.25 on the ease curve gives 0.15625, not the 0.5 of an unscaled channel
            Assert.Equal(-80f + 0.15625f * 70f, Db("musicVol"), 3);
            Assert.Equal(-80f, Db("sfxVol"), 3);
        }

        [Fact]
        public void RebindFromTheExitMenusControlsFreesTheKeyAndComesBackWithTheCameraLock()
        {
            StartTests.BootAndJoin(rest, "binder", "Keys");
            bool changed = false;
            UKMessenger.AddListener("keybindings.changed", new GameObject("Listener"), () => changed = true);

            // USE's row, then G, which is OPEN_JUDGEMENT's default key
            Enter("key Escape", "click Controls", "click USE", "key G", "click CameraLock");

            Assert.True(changed);
            Assert.Equal(KeyCode.G, InputManager.Instance.GetKeyCode(InputManager.Button.USE));
            Assert.Equal(KeyCode.None, InputManager.Instance.GetKeyCode(InputManager.Button.OPEN_JUDGEMENT));
            Assert.True(ControlsWindowManager.Instance.CameraLock);
            Assert.True(Stored("input.config"));

            Restart();
            Assert.Equal(KeyCode.G, InputManager.Instance.GetKeyCode(InputManager.Button.USE));
            Assert.Equal(KeyCode.None, InputManager.Instance.GetKeyCode(InputManager.Button.OPEN_JUDGEMENT));
            Assert.True(ControlsWindowManager.Instance.CameraLock);
        }

        [Fact]
        public void TheControlsWidthFollowsTheScreenResolution()
        {
            StartTests.BootAndJoin(rest, "viewer", "Eyes");
            Enter("key J");
            var scale = UnityEngine.Object.FindObjectOfType<UnityUIResolutionScale>();
            Assert.Equal(700f, scale.rect.sizeDelta.x);

            // full screen drops to a 1024 x 768 window, then back to the largest resolution
            Enter("key F10");
            Assert.Equal(600f, scale.rect.sizeDelta.x);
            Enter("key F10");
            Assert.Equal(700f, scale.rect.sizeDelta.x);
            Assert.Equal(1920, Screen.width);
        }

        [Fact]
        public void TheExitMenusLanguageIsDownloadedStoredAndComesBackOfflineAfterRestart()
        {
            // the served French file lacks MENU.SEASON, which then keeps its English fallback
            rest.State.SetTranslation("master/lang_fr.json", "[{\"key\": \"YES\", \"text\": \"Oui (serveur)\", \"group\": \"INGAME_UI\", \"context\": \"\", \"max_len\": \"0\"}]");
            StartTests.BootAndJoin(rest, "speaker", "Voice");

            Enter("key Escape", "click fr");

            Assert.True(RunUntil(() => Translation.Instance.CurrentLanguage == "fr" && Tr._("INGAME_UI.YES") == "Oui (serveur)"));
            Assert.Equal("Season", Tr._("MENU.SEASON"));
            // the chosen language's row can't be chosen again
            var rows = UnityEngine.Object.FindObjectsOfType<UnityUISelectLanguageListItem>().Where(it => it.gameObject.activeInHierarchy);
            Assert.Equal(new[] { "fr" }, rows.Where(it => !it.ButtonSelect.interactable).Select(it => it.TextName.text));

            rest.Dispose();
            Restart();
            Assert.True(RunUntil(() => Translation.Instance.CurrentLanguage == "fr" && Tr._("INGAME_UI.YES") == "Oui (serveur)"));
            Assert.Equal("fr", Storage.Instance.LoadText("lang.config"));
        }

        [Fact]
        public void HudFoldAndMapLayerAreSavedInUiConfigAndComeBackAfterRestart()
        {
            StartTests.BootAndJoin(rest, "folder", "Folds");
            var opportunities = UnityUIGameInterface.Instance.OpportunitiesHUD.OpportunityList.gameObject;
            Assert.True(opportunities.activeSelf);

            // the materials layer starts hidden
            Enter("click OpportunitiesFold", "key M", "click Layer_materials");

            Assert.False(opportunities.activeSelf);
            Assert.True(UnityUIWorldMap.Instance.BulkImage.gameObject.activeSelf);
            Assert.True(Stored("ui.config"));

            PlayerLoop.Reset();
            Input.ResetAll();
            StartTests.BootAndJoin(rest, "folder2", "Folds2");
            Assert.False(UnityUIGameInterface.Instance.OpportunitiesHUD.OpportunityList.gameObject.activeSelf);
            Enter("key M");
            Assert.True(UnityUIWorldMap.Instance.BulkImage.gameObject.activeSelf);
            Assert.False(UnityUIWorldMap.Instance.IngredientsImage.gameObject.activeSelf);
        }

        [Fact]
        public void AfterDontShowAgainTheClanPromptStaysAwayAndItsWindowHasHelpAndCloses()
        {
            StartTests.BootAndJoin(rest, "loner", "Alone");
            int prompts = 0;
            UKMessenger.AddListener("clan_auto_join_popup", new GameObject("Listener"), () => prompts++);

            // a while into the session a player without a clan is asked to join one
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<UIToggelPlayerPref>() != null, 15));
            Assert.False(UnityEngine.Object.FindObjectOfType<UIToggelPlayerPref>().GetComponent<Toggle>().isOn);
            Enter("click DontShowAgain");
            // its window's help opens in a window of its own; the close buttons close both
            Enter("click Help");
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>(), it => it.name == "TextHelp" && it.text == "HELP.CLAN_AUTO_JOIN");
            Enter("click Close", "click Close");
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<UnityUIWindow>());

            PlayerPrefs.Reload();
            Assert.Equal(1, PlayerPrefs.GetInt("dont_show_autojoin", 0));
            UKMessenger.Broadcast("sessionstats.start", false);
            Assert.Equal(1, prompts);
        }

        [Fact]
        public void TheLoginFieldKeepsTheLastUserName()
        {
            StartTests.Boot(rest);
            Enter("key Space", "type Username remembered");

            Restart();
            Assert.Equal("remembered", UnityEngine.Object.FindObjectOfType<UnityUISessionLogin>().Username.text);
            Assert.Equal("remembered", UnityUIFeedback.GetAccountName());
        }
    }
}
