/*
 * Each click passes the Lua function name to LuaGuiUtils.CallFunction with no element or class.
 */
using UnityEngine;

namespace LuaGui
{
	public class LuaButton : MonoBehaviour {
		public static void OnButtonClick(GameObject obj, string func, KopiLua.Lua.lua_State L) {
			obj.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate {
				LuaGuiUtils.CallFunction(L, func, null, "");
			});
		}
	}
}
