/*
 * Lua setters that configure a UnityUIStatusBar component: its value, maximum, arrow count and bar
 * color, plus the target object and the source names it reads from.
 */
using UnityEngine;
using UnityEngine.UI;

using static KopiLua.Lua;

namespace LuaGui
{
	public class LuaStatusBar : MonoBehaviour
	{
		public static void SetStatusBarValue(GameObject obj, float value)
		{
			obj.GetComponent<UnityUIStatusBar>().value = value;
		}

		public static void SetStatusBarMaxValue(GameObject obj, float max)
		{
			obj.GetComponent<UnityUIStatusBar>().maxValue = max;
		}

		public static void SetStatusBarArrows(GameObject obj, int arrows)
		{
			obj.GetComponent<UnityUIStatusBar>().arrows = arrows;
		}

		public static void SetStatusBarColor(GameObject obj, int red, int green, int blue, int alpha)
		{
			// Channels come in as 0 to 255 and are divided by 255, so 128 becomes about 0.502. The
			// Image is on a child named Bar.
			obj.transform.Find("Bar").GetComponent<Image>().color = new Color(red / 255f, green / 255f, blue / 255f, alpha / 255f);
		}

		public static void SetStatusBarTarget(GameObject obj, GameObject target, string component)
		{
			// Sets the target object and the component name together in one call.
			obj.GetComponent<UnityUIStatusBar>().targetObject = target;
			obj.GetComponent<UnityUIStatusBar>().componentName = component;
		}

		public static void SetStatusBarValueSource(GameObject obj, string name)
		{
			obj.GetComponent<UnityUIStatusBar>().valueSource = name;
		}

		public static void SetStatusBarMaxValueSource(GameObject obj, string name)
		{
			obj.GetComponent<UnityUIStatusBar>().valueMaxSource = name;
		}

		public static void SetStatusBarArrowSource(GameObject obj, string name)
		{
			obj.GetComponent<UnityUIStatusBar>().arrowSource = name;
		}
	}
}
