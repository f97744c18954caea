/*
 * Calls a per-object Lua load function on Start and a destroy function on OnDestroy. Both use the
 * Lua state of the LuaGuiInit on GuiInit and pass the object and className. Nothing runs until
 * that state exists.
 */
using UnityEngine;

namespace LuaGui
{
	public class LuaGuiGameObject : MonoBehaviour
	{
		public GameObject GuiInit;

		public string LoadFunction;
		public string DestroyFunction;
		public string className;

		void Start() {
			if (GuiInit != null && GuiInit.GetComponent<LuaGuiInit>().L != null) {
				LuaGuiUtils.CallFunction(GuiInit.GetComponent<LuaGuiInit>().L, LoadFunction, this.gameObject, className);
			}
		}

		void OnDestroy() {
			if (GuiInit != null && GuiInit.GetComponent<LuaGuiInit>().L != null) {
				LuaGuiUtils.CallFunction(GuiInit.GetComponent<LuaGuiInit>().L, DestroyFunction, this.gameObject, className);
			}
		}
	}
}
