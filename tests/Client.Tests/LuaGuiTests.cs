// Pending: compiles once src/LuaGui/LuaGuiInit.cs is in the build (it waits for InputMode, and LuaSkillButton
// for UnityUISkillButton); then rename to LuaGuiTests.cs. Passed on a scratch copy with placeholders for those two.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using LuaGui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Client.Tests
{
    /// <summary>J54: the GUI that LuaGuiInit builds from the Lua scripts in StreamingAssets/gui.</summary>
    [Collection("engine")]
    public class LuaGuiTests
    {
        static string ShippedStreamingAssets([CallerFilePath] string here = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "../../src/StreamingAssets"));
        }

        /// <summary>
        /// Starts LuaGuiInit as a scene holds it: element prototypes named after their Lua classes
        /// (kept under an inactive holder), the script file and the local player it is given.
        /// </summary>
        static LuaGuiInit StartGui(string streamingAssets, string luaFile, UnityUIDataCharacter player)
        {
            Application.streamingAssetsPath = streamingAssets;
            var holder = new GameObject("Prototypes");
            holder.SetActive(false);
            var prototypes = new List<GameObject>();
            foreach (string name in new[] { "Panel", "Text", "Button", "Checkbox", "Scrollbar", "Sprite", "StatusBar", "SkillButton", "Bar", "SkillImage" }) {
                var p = new GameObject(name, typeof(RectTransform), typeof(UnityUIBasic));
                p.transform.SetParent(holder.transform);
                prototypes.Add(p);
            }
            prototypes[0].AddComponent<Image>();
            prototypes[1].AddComponent<Text>();
            prototypes[2].AddComponent<Image>();
            prototypes[2].AddComponent<Button>();
            prototypes[3].AddComponent<Toggle>();
            prototypes[4].AddComponent<Scrollbar>();
            prototypes[5].AddComponent<Image>();
            prototypes[6].AddComponent<UnityUIStatusBar>();
            prototypes[7].AddComponent<Button>();
            prototypes[7].AddComponent<UnityUISkillButton>();
            prototypes[8].AddComponent<Image>().transform.SetParent(prototypes[6].transform);
            prototypes[9].AddComponent<Image>().transform.SetParent(prototypes[7].transform);

            var gui = new GameObject("Canvas").AddComponent<LuaGuiInit>();
            gui.prototypes = prototypes.Take(8).ToArray();
            gui.luaFile = luaFile;
            gui.targetObject = player.gameObject;
            gui.className = "LuaLocalPlayer";
            PlayerLoop.Step(0.02f);
            PlayerLoop.Step(0.02f);
            return gui;
        }

        static string[] Texts()
        {
            return Object.FindObjectsOfType<Text>().Select(t => t.text).ToArray();
        }

        [Fact]
        public void ShippedScriptsBuildTheGuiForTheLocalPlayerAndAnswerTheirButton()
        {
            PlayerLoop.Reset();
            var player = new GameObject("Player").AddComponent<UnityUIDataCharacter>();
            player.Name = "Tester";
            player.Health = 80;
            player.HealthMax = 120;
            StartGui(ShippedStreamingAssets(), "main.lua", player);

            Assert.Contains("Tester  80 / 120", Texts());
            var health = Object.FindObjectsOfType<UnityUIStatusBar>().Single(b => b.valueSource == "Health");
            Assert.Equal(80f, health.value);
            Assert.Equal(120f, health.maxValue);

            Object.FindObjectsOfType<Button>().Single(b => b.name.StartsWith("Button")).onClick.Invoke();
            Assert.Contains("pressed 1 times", Texts());

            // F5 makes the script call ReloadLUA: the old GUI goes and the scripts build a new one
            Input.SetKey(KeyCode.F5, true);
            PlayerLoop.Step(0.02f);
            Input.SetKey(KeyCode.F5, false);
            PlayerLoop.Step(0.02f);
            PlayerLoop.Step(0.02f);
            Assert.Single(Object.FindObjectsOfType<Button>(), b => b.name.StartsWith("Button"));
            Assert.Contains("pressed 0 times", Texts());
        }

        [Fact]
        public void LuaErrorIsCaughtAndReportedAndTheGuiGoesOn()
        {
            PlayerLoop.Reset();
            string dir = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(dir, "gui", "lua"));
            File.WriteAllText(Path.Combine(dir, "gui", "lua", "failing.lua"), "function OnLoad(player)\n  Missing()\nend\n");
            var errors = new List<string>();
            Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
            Application.logMessageReceived += log;
            try {
                var gui = StartGui(dir, "failing.lua", new GameObject("Player").AddComponent<UnityUIDataCharacter>());
                PlayerLoop.Step(0.02f);
                Assert.NotNull(gui.L);
            } finally {
                Application.logMessageReceived -= log;
            }
            Assert.Contains(errors, e => e.Contains(":2: attempt to call a nil value (global 'Missing')"));
        }
    }
}
