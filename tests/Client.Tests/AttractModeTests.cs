using System.Collections.Generic;
using System.IO;
using System.Threading;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Client.Tests.GameServerTests;

namespace Client.Tests
{
    /// <summary>AttractionMode plays the intro trailer after the menu has been idle, the outro on quit.</summary>
    [Collection("engine")]
    public class AttractModeTests
    {
        /// <summary>The menu, not started, in one of its screens; AttractionMode with a short timeout.</summary>
        static void StartIdleMenu(float timeout)
        {
            PlayerLoop.Reset();
            var menuObject = new GameObject("OutOfGameMenu");
            menuObject.SetActive(false);
            OutOfGameMenu.Instance = menuObject.AddComponent<OutOfGameMenu>();
            OutOfGameMenu.Instance.fsm.ForceState(FSMOutOfGameMenu.State.MAIN_CHAR);
            new GameObject("AttractionMode").AddComponent<AttractionMode>().Timeout = timeout;
            PlayerLoop.Step(0.02f);
        }

        /// <summary>
        /// The start's menu with --attract-mode: idle, it loads the intro trailer, whose movie plays,
        /// ends and starts again until a key leads back to the menu; a quit plays the outro, then
        /// the client quits.
        /// </summary>
        [Fact]
        public void IdleMenuLoopsTheIntroUntilAKeyAndQuitPlaysTheOutro()
        {
            PlayerLoop.Reset();
            Input.ResetAll();
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            var movies = new List<string>();
            Application.LogCallback log = (text, stack, type) => { if (text.StartsWith("FROM PLUGIN") && text.Contains("loaded")) movies.Add(text); };
            Application.logMessageReceived += log;
            TrailerScenes.AttractMode = true;
            try {
                Player.Program.Boot();
                Assert.True(RunUntil(() => Terminal.MenuState == "LOGIN"));
                Object.FindObjectOfType<AttractionMode>().Timeout = 0.5f;
                Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "Scenes/trailer_intro"));
                // the stand-in's movie lasts 5 s: the loop loads it again
                Assert.True(RunUntil(() => movies.Count == 2, 15));
                Assert.True(RunUntil(() => Object.FindObjectOfType<PlayTrailer>().fsm.State == FSMTrailer.State.PLAYING));

                Terminal.Lines.Enqueue("key Space");
                Assert.True(RunUntil(() => Terminal.MenuState == "LOGIN"));
                Terminal.Lines.Enqueue("click Quit");
                Assert.True(RunUntil(() => Application.QuitRequested, 15));
                Assert.Contains("trailer_outro", movies[movies.Count - 1]);
            } finally {
                TrailerScenes.AttractMode = false;
                Application.logMessageReceived -= log;
                PlayerLoop.Reset();
                Input.ResetAll();
            }
        }

        [Fact]
        public void InputResetsTheIdleTimer()
        {
            StartIdleMenu(0.3f);
            Input.SetKey(KeyCode.Space, true);
            for (int i = 0; i < 5; i++) {
                Thread.Sleep(100);
                PlayerLoop.Step(0.02f);
            }
            Input.SetKey(KeyCode.Space, false);
            PlayerLoop.Step(0.02f);
            Assert.NotEqual("Scenes/trailer_intro", SceneManager.GetActiveScene().name);

            Thread.Sleep(400);
            PlayerLoop.Step(0.02f);
            PlayerLoop.Step(0.02f);
            Assert.Equal("Scenes/trailer_intro", SceneManager.GetActiveScene().name);
        }
    }
}
