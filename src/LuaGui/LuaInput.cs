using UnityEngine;
using UnityEngine.UI;

namespace LuaGui
{
	public class LuaInput : MonoBehaviour
	{
		/// <summary>
		/// Reads the value of an input field on the object, or else the first Text found in the
		/// object or its children.
		/// </summary>
		public static string GetInputText(GameObject obj)
		{
			InputField field = obj.GetComponent<InputField>();
			if (field != null)
				return field.text;
			return obj.GetComponentInChildren<Text>().text;
		}

		public static void SetInputText(GameObject obj, string text)
		{
			InputField field = obj.GetComponent<InputField>();
			if (field != null)
			{
				field.text = text;
				return;
			}
			obj.GetComponentInChildren<Text>().text = text;
		}
	}
}
