/*
 * Holds the Lua helpers that AddComponent exposes: for component X the class must be
 * LuaComponentX, and its public static methods become element methods. Dragable and Mask add none.
 * Colors take 0 to 255 channels divided by 255. Offsets negate y so Lua's downward y maps to
 * Unity's upward y, so (2, 3) becomes effectDistance (2, -3).
 */
using UnityEngine;

namespace LuaGui
{
	public class LuaComponentDragable : MonoBehaviour
	{
	}

	public class LuaComponentMask : MonoBehaviour
	{
	}

	public class LuaComponentFadeColor : MonoBehaviour {
		public static void SetFadeColor1(GameObject obj, int red, int green, int blue, int alpha)
		{
			obj.GetComponent<FadeColor>().color1 = new Color(red / 255f, green / 255f, blue / 255f, alpha / 255f);
		}
		
		public static void SetFadeColor2(GameObject obj, int red, int green, int blue, int alpha)
		{
			obj.GetComponent<FadeColor>().color2 = new Color(red / 255f, green / 255f, blue / 255f, alpha / 255f);
		}
	}

	public class LuaComponentOutline : MonoBehaviour
	{
		public static void SetOutlinePosition(GameObject obj, float x, float y) {
			obj.GetComponent<UnityEngine.UI.Outline>().effectDistance = new Vector2(x, -y);
		}

		public static void SetOutlineColor(GameObject obj, int red, int green, int blue, int alpha)
		{
			obj.GetComponent<UnityEngine.UI.Outline>().effectColor = new Color(red / 255f, green / 255f, blue / 255f, alpha / 255f);
		}
	}
		
	public class LuaComponentShadow : MonoBehaviour
	{
		public static void SetShadowPosition(GameObject obj, float x, float y) {
			obj.GetComponent<UnityEngine.UI.Shadow>().effectDistance = new Vector2(x, -y);
		}

		public static void SetShadowAlpha(GameObject obj, int alpha)
		{
			// The shadow color is always black and only its alpha varies, so 128 gives about 0.5.
			obj.GetComponent<UnityEngine.UI.Shadow>().effectColor = new Color(0, 0, 0, alpha / 255f);
		}
	}
}
