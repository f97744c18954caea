using UnityEngine;
using UnityEngine.UI;

namespace LuaGui
{
	public class LuaInput : MonoBehaviour
	{
		/// <summary>
		/// Reads the first Text found in the object or its children, which for an input field is
		/// its displayed text.
		/// </summary>
		public static string GetInputText(GameObject obj)
		{
			return obj.GetComponentInChildren<Text>().text;
		}

		public static void SetInputText(GameObject obj, string text)
		{
			obj.GetComponentInChildren<Text>().text = text;
		}
	}
}
