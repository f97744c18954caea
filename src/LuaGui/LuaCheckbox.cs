/*
 * Reads and writes a Toggle's state for Lua, and forwards each change to a named global Lua
 * function.
 */
using UnityEngine;
using System;
using KopiLua;

namespace LuaGui
{
	public class LuaCheckbox : MonoBehaviour
	{
		public static bool GetCheckboxValue(GameObject obj) {
			return obj.GetComponent<UnityEngine.UI.Toggle>().isOn;
		}

		public static void SetCheckboxValue(GameObject obj, bool check) {
			obj.GetComponent<UnityEngine.UI.Toggle>().isOn = check;
		}

		public static void OnCheckboxValueChange(GameObject obj, string func, Lua.lua_State L) {
			obj.GetComponent<UnityEngine.UI.Toggle>().onValueChanged.AddListener(delegate(bool a) {
				// The global is looked up again on every change. It is called as func(element,
				// isOn) with the error handler at slot 1. On failure the message is popped,
				// appended to LuaGuiInit.debug and logged. A global that is not a function is
				// popped unused.
				Lua.lua_getglobal(L, (Lua.CharPtr)func);
				if (Lua.lua_isfunction(L, -1)) {
					Lua.lua_pushlightuserdata(L, obj);
					Lua.lua_pushboolean(L, Convert.ToInt32(obj.GetComponent<UnityEngine.UI.Toggle>().isOn));
					if (Lua.lua_pcall(L, 2, 0, 1) != 0) {
						string s = LuaGuiUtils.ToReadableString(L, -1);
						Lua.lua_pop(L, 1);
						LuaGuiInit.debug += s;
						Debug.LogError(s);
					}
				} else {
					Lua.lua_pop(L, 1);
				}
			});
		}
	}
}
