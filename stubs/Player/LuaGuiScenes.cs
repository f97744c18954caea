// Part of the start (stubs/Player): the Lua-scripted GUI over the in-game HUD, as the in-game UI
// scene holds it: LuaGuiInit with the element prototypes its scripts create (each named after its
// Lua class LuaGui.Lua<name>), running StreamingAssets/gui/lua/main.lua for the local player that
// its scripts read through LuaLocalPlayer (the HUD's UnityUIDataCharacter). Blank art.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneObjects;

namespace Player
{
    public static class LuaGuiScenes
    {
        /// <summary>
        /// LuaGuiInit on its own object after the HUD (drawn over it), its elements placed on it.
        /// </summary>
        public static Component LuaGui(Transform canvas, Component hud)
        {
            var go = Obj("LuaGui", canvas);
            var gui = Script(go, "LuaGui.LuaGuiInit");
            if (gui == null || hud == null)
            {
                return gui;
            }
            var prototypes = new List<GameObject>();
            foreach (var name in new[] { "Panel", "Text", "Button", "Checkbox", "Scrollbar", "Sprite", "StatusBar", "SkillButton" })
            {
                var prototype = GameObject.MakePrefab(Obj(name, canvas));
                Script(prototype, "UnityUIBasic");
                prototypes.Add(prototype);
            }
            prototypes[0].AddComponent<Image>();
            prototypes[1].AddComponent<Text>();
            prototypes[2].AddComponent<Image>();
            prototypes[2].AddComponent<Button>();
            prototypes[3].AddComponent<Toggle>();
            prototypes[4].AddComponent<Scrollbar>();
            prototypes[5].AddComponent<Image>();
            // a bar shows its value in the child "Bar", a skill button its icon in "SkillImage"
            Script(prototypes[6], "UnityUIStatusBar");
            Obj("Bar", prototypes[6].transform).AddComponent<Image>();
            prototypes[7].AddComponent<Button>();
            Script(prototypes[7], "UnityUISkillButton");
            Obj("SkillImage", prototypes[7].transform).AddComponent<Image>();
            Set(gui, "prototypes", prototypes);
            Set(gui, "luaFile", "main.lua");
            Set(gui, "targetObject", hud.transform.Find("LocalPlayer").gameObject);
            Set(gui, "className", "LuaLocalPlayer");
            return gui;
        }
    }
}
