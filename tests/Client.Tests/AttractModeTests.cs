// Pending: compiles once src/AttractionMode.cs is in the build (it waits for OutOfGameMenu); then rename to
// AttractModeTests.cs. Passed on a scratch copy with a placeholder OutOfGameMenu (Instance, fsm).
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Client.Tests
{
    /// <summary>J55: AttractionMode plays the intro trailer after the menu has been idle, the outro on quit.</summary>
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

        [Fact]
        public void IdleMenuLoadsTheIntroAndQuitLoadsTheOutro()
        {
            StartIdleMenu(0.2f);
            PlayerLoop.Step(0.02f);
            Assert.NotEqual("Scenes/trailer_intro", SceneManager.GetActiveScene().name);

            Thread.Sleep(300);
            PlayerLoop.Step(0.02f);
            PlayerLoop.Step(0.02f);
            Assert.Equal("Scenes/trailer_intro", SceneManager.GetActiveScene().name);

            StartIdleMenu(30f);
            Application.Quit();
            PlayerLoop.Step(0.02f);
            Assert.False(Application.QuitRequested);
            Assert.Equal("Scenes/trailer_outro", SceneManager.GetActiveScene().name);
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
