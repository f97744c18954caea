/*
 * Lua setters for a skill button's image, timeouts, fill amounts, hotkey and highlight flags on
 * its UnityUISkillButton component, plus two ways to bind a Lua function to its click.
 */
using UnityEngine;
using UnityEngine.UI;

using static KopiLua.Lua;

namespace LuaGui
{
	public class LuaSkillButton : MonoBehaviour
	{
		public static void SetSkillButtonImage(GameObject obj, string name)
		{
			// The image lives on a child named SkillImage, and the sprite is looked up by name in
			// the UnityUISprites instance.
			obj.transform.Find("SkillImage").GetComponent<Image>().sprite = UnityUISprites.Instance.GetByName(name);
		}

		public static void SetSkillButtonTimeout(GameObject obj, float timeout)
		{
			obj.GetComponent<UnityUISkillButton>().timeout = timeout;
		}

		public static void SetSkillButtonFillAmount(GameObject obj, float fillAmount)
		{
			obj.GetComponent<UnityUISkillButton>().fillAmount = fillAmount;
		}

		public static void SetSkillButtonFillAmount2(GameObject obj, float fillAmount)
		{
			obj.GetComponent<UnityUISkillButton>().fillAmount2 = fillAmount;
		}

		public static void SetSkillButtonHotkey(GameObject obj, string hotkey)
		{
			obj.GetComponent<UnityUISkillButton>().hotkey = hotkey;
		}

		public static void SetSkillButtonHighlightColor(GameObject obj, int red, int green, int blue, int alpha)
		{
		}

		public static void SetSkillButtonHighlightColor2(GameObject obj, int red, int green, int blue, int alpha)
		{
		}

		public static void SetSkillButtonHighlight(GameObject obj, bool highlight)
		{
			obj.GetComponent<UnityUISkillButton>().isHighlight = highlight;
		}

		public static void SetSkillButtonHighlight2(GameObject obj, bool highlight)
		{
			obj.GetComponent<UnityUISkillButton>().isHighlight2 = highlight;
		}

		public static void SetSkillButtonTimeoutSource(GameObject obj, string timeout)
		{
			obj.GetComponent<UnityUISkillButton>().timeSource = timeout;
		}

		public static void OnSkillButtonActivate(GameObject obj, string func, lua_State L)
		{
			// The function runs only when both fill amounts have reached 1, so a click at
			// fillAmount 0.5 does nothing.
			obj.GetComponent<Button>().onClick.AddListener(() =>
			{
				if (obj.GetComponent<UnityUISkillButton>().fillAmount >= 1f && obj.GetComponent<UnityUISkillButton>().fillAmount2 >= 1f)
				{
					LuaGuiUtils.CallFunction(L, func);
				}
			});
		}

		public static void OnSkillButtonClick(GameObject obj, string func, lua_State L)
		{
			// Unlike OnSkillButtonActivate, this calls the function on every click.
			obj.GetComponent<Button>().onClick.AddListener(() =>
			{
				LuaGuiUtils.CallFunction(L, func);
			});
		}
	}
}
