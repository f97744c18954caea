/*
 * Lua access to a UI Text component: get and set its text, set its alignment from two words, and
 * set its font and size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LuaGui
{
	public class LuaText : MonoBehaviour
	{
		public static string GetText(GameObject obj)
		{
			return obj.GetComponent<Text>().text;
		}

		public static void SetText(GameObject obj, string text)
		{
			obj.GetComponent<Text>().text = text;
		}

		/// <summary>
		/// align picks the column (left, center, right) and align2 the row (top, middle, bottom).
		/// For example, center with bottom gives LowerCenter, and any other word leaves the
		/// alignment unchanged.
		/// </summary>
		public static void SetTextAlign(GameObject obj, string align, string align2)
		{
			if (align == "left")
			{
				if (align2 == "top")
				{
					obj.GetComponent<Text>().alignment = TextAnchor.UpperLeft;
				}
				else if (align2 == "middle")
				{
					obj.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
				}
				else if (align2 == "bottom")
				{
					obj.GetComponent<Text>().alignment = TextAnchor.LowerLeft;
				}
			}
			else if (align == "center")
			{
				if (align2 == "top")
				{
					obj.GetComponent<Text>().alignment = TextAnchor.UpperCenter;
				}
				else if (align2 == "middle")
				{
					obj.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
				}
				else if (align2 == "bottom")
				{
					obj.GetComponent<Text>().alignment = TextAnchor.LowerCenter;
				}
			}
			else if (align == "right")
			{
				if (align2 == "top")
				{
					obj.GetComponent<Text>().alignment = TextAnchor.UpperRight;
				}
				else if (align2 == "middle")
				{
					obj.GetComponent<Text>().alignment = TextAnchor.MiddleRight;
				}
				else if (align2 == "bottom")
				{
					obj.GetComponent<Text>().alignment = TextAnchor.LowerRight;
				}
			}
		}

		public static void SetFont(GameObject obj, string name)
		{
			// The font is looked up by name in the UnityUIFonts instance.
			obj.GetComponent<Text>().font = UnityUIFonts.Instance.GetByName(name);
		}

		public static void SetFontSize(GameObject obj, int size)
		{
			obj.GetComponent<Text>().fontSize = size;
		}
	}
}
