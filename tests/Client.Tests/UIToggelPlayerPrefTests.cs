using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Client.Tests
{
    /// <summary>J48: a toggle that shows and stores a PlayerPrefs flag (UIToggelPlayerPref on its Toggle).</summary>
    [Collection("engine")]
    public class UIToggelPlayerPrefTests
    {
        static Toggle CreateToggle(string key)
        {
            var pref = new GameObject("Toggle").AddComponent<UIToggelPlayerPref>();
            pref.Key = key;
            PlayerLoop.Step(0.02f);
            return pref.GetComponent<Toggle>();
        }

        [Fact]
        public void ToggleShowsStoredPreferenceAndStoresItsNewValue()
        {
            PlayerLoop.Reset();
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            PlayerPrefs.Reload();
            PlayerPrefs.SetInt("hud.minimap", 1);

            var toggle = CreateToggle("hud.minimap");
            Assert.True(toggle.isOn);

            toggle.isOn = false;
            PlayerPrefs.Reload();
            Assert.False(CreateToggle("hud.minimap").isOn);
            Assert.Equal(0, PlayerPrefs.GetInt("hud.minimap", 1));
        }
    }
}
