/*
 * Tests the Lua-scripted GUI over the in-game HUD in two ways: by driving the whole player program
 * through its console lines, and by building the GUI alone from a temporary script folder. Texts
 * collects every UI Text string so asserts can look for what the scripts rendered. Enter queues
 * console lines and keeps the loop running a short while longer so the scripts' reactions show up.
 * Both tests reset the player loop and put shared statics back in finally blocks (input, paths,
 * log callbacks, the program's REST prefix), since every class in the "engine" collection uses the
 * same engine state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LuaGui;
using Player;
using Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Client.Tests.GameServerTests;

namespace Client.Tests
{
    /// <summary>The GUI that LuaGuiInit builds over the in-game HUD from the Lua scripts in StreamingAssets/gui.</summary>
    [Collection("engine")]
    public class LuaGuiTests
    {
        static string[] Texts()
        {
            // The result is in no order the asserts rely on: they only test whether a string is
            // among the texts.
            return Object.FindObjectsOfType<Text>().Select(t => t.text).ToArray();
        }

        static void Enter(params string[] lines)
        {
            foreach (var line in lines) {
                // Terminal.Lines is the queue the player program drains. Once it is empty, every
                // line has been taken, but its effect may not have shown yet.
                Terminal.Lines.Enqueue(line);
            }
            Assert.True(RunUntil(() => Terminal.Lines.IsEmpty));
            // The condition never holds, so this only runs the loop for the span given and
            // returns; its false result is not checked.
            RunUntil(() => false, 0.3);
        }

        /// <summary>
        /// In the game, the shipped scripts show the local player's name, health and bars; the
        /// script's button counts the clicks, and F5 reloads the scripts into a new GUI.
        /// </summary>
        [Fact]
        public void ShippedScriptsShowTheLocalPlayerOverTheHudAndAnswerTheirButton()
        {
            // Reset the loop and input so objects and held keys from earlier tests are gone. A
            // fresh persistent path keeps saved data from other runs out.
            PlayerLoop.Reset();
            Input.ResetAll();
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            using (var game = GameServer.Start(0))
            using (var rest = RestServer.Start("http://127.0.0.1:" + FreePort() + "/", "127.0.0.1:" + game.Port)) {
                try {
                    StartTests.BootAndJoin(rest, "lua", "Hero");
                    // The exact string the shipped scripts render, with two spaces after the name.
                    Assert.True(RunUntil(() => Texts().Contains("Hero  100 / 100")));
                    // Single throws unless exactly one status bar is bound to "Health".
                    var health = Object.FindObjectsOfType<UnityUIStatusBar>().Single(b => b.valueSource == "Health");
                    Assert.Equal(100f, health.maxValue);

                    // Two clicks of the script's button make its counter read 2.
                    Enter("click Button", "click Button");
                    Assert.Contains("pressed 2 times", Texts());

                    // F5 makes the script call ReloadLUA: the old GUI goes and the scripts build a new one
                    Enter("key F5");
                    // Exactly one button named Button... is left after the reload, so the old
                    // GUI's button went rather than staying beside the new one. The count back at
                    // 0 shows the new scripts start with fresh state.
                    Assert.Single(Object.FindObjectsOfType<Button>(), b => b.name.StartsWith("Button"));
                    Assert.Contains("pressed 0 times", Texts());
                } finally {
                    // Clears the program's REST prefix so later tests start unpointed.
                    Player.Program.PointAt(null);
                    PlayerLoop.Reset();
                    Input.ResetAll();
                }
            }
        }

        /// <summary>
        /// One script fails at run time inside OnLoad and the other does not parse. Both expected
        /// messages carry the Lua line ":2:".
        /// </summary>
        [Theory]
        [InlineData("failing.lua", "function OnLoad(player)\n  Missing()\nend\n", ":2: attempt to call a nil value (global 'Missing')")]
        [InlineData("unclosed.lua", "function OnLoad(player\nend\n", ":2: ')' expected near 'end'")]
        public void LuaErrorIsCaughtAndReportedAndTheGuiGoesOn(string file, string script, string message)
        {
            PlayerLoop.Reset();
            // The script is the only file under dir/gui/lua, and streamingAssetsPath is swapped to
            // dir so LuaGuiInit loads just this file. The old path is kept to be restored.
            string dir = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(dir, "gui", "lua"));
            File.WriteAllText(Path.Combine(dir, "gui", "lua", file), script);
            string streamingAssets = Application.streamingAssetsPath;
            Application.streamingAssetsPath = dir;
            var errors = new List<string>();
            // Only Error-level log messages are collected; warnings and info are ignored.
            Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
            Application.logMessageReceived += log;
            try {
                var hud = new GameObject("GameInterface");
                // A minimal HUD: a GameInterface object with a LocalPlayer child holding
                // UnityUIDataCharacter, passed as the HUD the GUI is built over.
                new GameObject("LocalPlayer").AddComponent<UnityUIDataCharacter>().transform.SetParent(hud.transform);
                // The cast throws if LuaGui returns anything other than a LuaGuiInit.
                var gui = (LuaGuiInit)LuaGuiScenes.LuaGui(new GameObject("UnityUI").transform, hud.transform);
                // Set before any step, so the first steps load this file.
                gui.luaFile = file;
                for (int i = 0; i < 3; ++i) {
                    PlayerLoop.Step(0.02f);
                }
                // A non-null Lua state after the error shows the GUI carried on instead of
                // dropping its interpreter.
                Assert.NotNull(gui.L);
            } finally {
                Application.logMessageReceived -= log;
                Application.streamingAssetsPath = streamingAssets;
            }
            // Checked after the finally block, once the handler is removed; errors already holds
            // every message logged during the steps.
            Assert.Contains(errors, e => e.Contains(message));
        }
    }
}
