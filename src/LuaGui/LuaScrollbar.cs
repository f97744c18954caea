/*
 * Lets Lua read and set a Scrollbar's value and register a global Lua function to run when that
 * value changes.
 */
using UnityEngine;
using UnityEngine.UI;

using static KopiLua.Lua;

namespace LuaGui
{
	public class LuaScrollbar : MonoBehaviour
	{
		public static float GetScrollbarValue(GameObject obj)
		{
			return obj.GetComponent<Scrollbar>().value;
		}

		public static void SetScrollbarValue(GameObject obj, float value)
		{
			obj.GetComponent<Scrollbar>().value = value;
		}

		public static void OnScrollbarValueChange(GameObject obj, string func, lua_State L)
		{
			// Each call adds another listener. The new value is dropped, and the function is
			// called with no arguments.
			obj.GetComponent<Scrollbar>().onValueChanged.AddListener((float f) =>
			{
				LuaGuiUtils.CallFunction(L, func);
			});
		}
	}
}
