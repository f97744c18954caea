/*
 * Declares only a static debug string, which starts empty.
 */
using UnityEngine;

namespace LuaGui
{
	public class LuaGuiError : MonoBehaviour
	{
		public static string debug = "";
	}
}
