/*
 * Static helpers shared by UI components. They cover random strings, sprite-name builders for
 * effects and clans, an effect polarity table, and setters for text, sprites, colors, fill, size,
 * alpha and transforms. Most setters do nothing when given a null target. They write only when the
 * new value differs from the current one: by equality for strings and sprites, or by a distance
 * above an epsilon for numbers. The promise-based text setters fill a text element once the
 * promise settles. A reflection-based member reader is cached per type and member name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PrilaRia;
using TalGameCommon;
using TalGameCommon.Data;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Promises;

public static class UnityUIHelper
{
	/// <summary>
	/// Reads one member value from the component passed in, as built by GetComponentMemberReader.
	/// </summary>
	public delegate object ComponentMemberReader (Component instance);
    /// <summary>
    /// One generator shared by every RandomString call.
    /// </summary>
    private static System.Random random = new System.Random();
    /// <summary>
    /// Keyed by component type name plus "_" plus member name; holds only members that were found.
    /// </summary>
    private static Dictionary<string, ComponentMemberReader> _cacheGetComponentMemberReader = new Dictionary<string, ComponentMemberReader> ();

    /// <summary>
    /// Picks length characters independently from chars, so repeats are possible. The default set
    /// includes a space, so a result may contain spaces.
    /// </summary>
    public static string RandomString(int length, string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 ")
    {
        return new string(Enumerable.Repeat(chars, length)
          .Select(s => s[random.Next(s.Length)]).ToArray());
    }

    public static string ConvertEffectToSpriteName(EffectType effect)
    {
        // Lowercases the enum name and removes "_rel" and "_abs" wherever they appear. STR_REL
        // becomes "icon-effect-str" and PHYS_DMG_REL becomes "icon-effect-phys_dmg".
        return "icon-effect-" + effect.ToString().ToLower().Replace("_rel", "").Replace("_abs", "");
    }

    public static string ConvertClanNameToSpriteName(string clanName)
    {
        // The hash is folded into 0 to 3, so each name maps to one of four icons and different
        // names can share one.
        int clanHash = (Mathf.Abs(clanName.GetHashCode()) % 4);

        // Pick the sprites 0 to 3
        return "clan-icon" + (clanHash);
    }

    /// <summary>
    /// Returns true only when it moved the transform. It returns false for a null transform or a
    /// move of 0.1 units or less under the default epsilon.
    /// </summary>
    public static bool SetTransformLocalPosition(Transform t, Vector3 localPosition, float epsilon = 0.1f)
    {
        if (t != null && Vector3.Distance(t.localPosition, localPosition) > epsilon)
        {
            t.localPosition = localPosition;
            return true;
        }
        return false;
    }

    public static bool SetTransformLocalScale(Transform t, Vector3 localScale, float epsilon = 0.1f)
    {
        if (t != null && Vector3.Distance(t.localScale, localScale) > epsilon)
        {
            t.localScale = localScale;
            return true;
        }
        return false;
    }

    public static bool SetTransformEulerRotation(Transform t, Vector3 localRotation, float epsilon = 0.1f)
    {
        // Compares world euler angles component by component. Equal rotations written differently,
        // such as 360 and 0 on one axis, count as different and are reassigned.
        if (t != null && Vector3.Distance(t.eulerAngles, localRotation) > epsilon)
        {
            t.eulerAngles = localRotation;
            return true;
        }
        return false;
    }

    public static bool IsEffectPositiv(EffectType type)
    {
        // Effect types not listed below fall through to false.
        switch (type)
        {
            case EffectType.HP: return true;
            case EffectType.MP: return false;
            case EffectType.STR_ABS: return true;
            case EffectType.STR_REL: return true;
            case EffectType.AGI_ABS: return true;
            case EffectType.AGI_REL: return true;
            case EffectType.VIT_ABS: return true;
            case EffectType.VIT_REL: return true;
            case EffectType.INT_ABS: return true;
            case EffectType.INT_REL: return true;
            case EffectType.LUC_ABS: return true;
            case EffectType.LUC_REL: return true;
            case EffectType.HITRATE_REL: return false;
            case EffectType.EVASION_REL: return false;
            case EffectType.CRIT_REL: return true;
            case EffectType.AVOID_CRIT_REL: return true;
            case EffectType.PHYS_DMG_REL: return false;
            case EffectType.PHYS_ABSORB_REL: return true;
            case EffectType.PHYS_REFLECT_REL: return true;
            case EffectType.MAG_DMG_REL: return false;
            case EffectType.MAG_ABSORB_REL: return true;
            case EffectType.MAG_REFLECT_REL: return true;
            case EffectType.WEAPON_DMG_REL: return true;
            case EffectType.WEAPON_ABSORB_REL: return false;
            case EffectType.WEAPON_REFLECT_REL: return false;
            case EffectType.PHYS_ACCURACY_ABS: return false;
            case EffectType.PHYS_DODGE_ABS: return false;
            case EffectType.MAG_ACCURACY_ABS: return false;
            case EffectType.MAG_DODGE_ABS: return false;
            case EffectType.WEAPON_ACCURACY_ABS: return false;
            case EffectType.WEAPON_DODGE_ABS: return false;
            case EffectType.PER_DAMAGE_ABS: return false;
            case EffectType.STAMINA_CONSUMPTION_ABS: return false;
            case EffectType.REVIVE: return true;
            case EffectType.TARGET_ATC_ABS: return false;
            case EffectType.TARGET_ACCURACY_ABS: return false;
            case EffectType.TARGET_PRICE_REL: return false;
            case EffectType.CHARACTER_STATUS: return false;
            case EffectType.CHARACTER_SHOCK: return false;
            case EffectType.STRIP_STATUS: return false;
            case EffectType.PHYS_DOT_ABS: return false;
            case EffectType.MAG_DOT_ABS: return false;
            case EffectType.WEAPON_DOT_ABS: return false;
            case EffectType.GAIN_CHARGE_REL: return true;
            case EffectType.GAIN_CHARGE_ABS: return false;
            case EffectType.MPCONSUMPTION_REL: return true;
            case EffectType.MPCONSUMPTION_ABS: return false;
            case EffectType.DMG_MOD_PHY_BACK: return false;
            case EffectType.DMG_MOD_PHY_FRONT: return false;
            case EffectType.DMG_ABSORB_PHY_BACK: return false;
            case EffectType.DMG_ABSORB_PHY_FRONT: return false;
            case EffectType.DMG_REFLECT_PHY_BACK: return false;
            case EffectType.DMG_REFLECT_PHY_FRONT: return false;
            case EffectType.DMG_MOD_MAG_BACK: return false;
            case EffectType.DMG_MOD_MAG_FRONT: return false;
            case EffectType.DMG_ABSORB_MAG_BACK: return false;
            case EffectType.DMG_ABSORB_MAG_FRONT: return false;
            case EffectType.DMG_REFLECT_MAG_BACK: return false;
            case EffectType.DMG_REFLECT_MAG_FRONT: return false;
            case EffectType.DMG_MOD_WEA_BACK: return false;
            case EffectType.DMG_MOD_WEA_FRONT: return false;
            case EffectType.DMG_ABSORB_WEA_BACK: return false;
            case EffectType.DMG_ABSORB_WEA_FRONT: return false;
            case EffectType.DMG_REFLECT_WEA_BACK: return false;
            case EffectType.DMG_REFLECT_WEA_FRONT: return false;
            case EffectType.MP_ON_HIT: return true;
            case EffectType.MP_ON_HIT_ABS: return true;
            case EffectType.MP_REFLECT: return false;
            case EffectType.STATUS_REFLECT: return false;
        }
        return false;
    }

    public static void SetText(Text text, string s)
    {
        // A null value therefore clears the element rather than leaving the old text in place.
        if (s == null) s = ""; // Write empty string if null
        if (text != null && text.text != s)
        {
            text.text = s;
        }
    }

    public static void SetText(Text text, Promise<string> p, string fallback = null)
    {
        // The null check runs when the promise resolves. Unity's overloaded equality makes a
        // component destroyed in the meantime test as null, so it is skipped.
        p.Done(s => {
            if (text != null)
            {
                UnityUIHelper.SetText(text, s);
            }
        }).Fail(() => {
            // On failure, the fallback is written only when it is non-empty; the error is logged
            // either way.
            if (text != null && !string.IsNullOrEmpty(fallback))
            {
                UnityUIHelper.SetText(text, fallback);
            }
            Debug.LogErrorFormat("settext promise {0} failed", p);
        });
    }

    public static void SetText(TextMeshProUGUI text, string s)
    {
        if(s == null) s = ""; // Write empty string if null
        if (text != null && text.text != s)
        {
            text.text = s;
        }
    }

    public static void SetText(TextMeshProUGUI text, Promise<string> p, string fallback = null)
    {
        p.Done(s => {
            if(text != null)
            {
                UnityUIHelper.SetText(text, s);
            }
        }).Fail(() => {
            if (text != null && !string.IsNullOrEmpty(fallback))
            {
                UnityUIHelper.SetText(text, fallback);
            }
            Debug.LogErrorFormat("settext promise {0} failed", p);
        });
    }

    public static void SetText(InputField input, string s)
    {
        if (s == null) s = ""; // Write empty string if null
        if (input != null && input.text != s)
        {
            input.text = s;
        }
    }

    public static void SetTextFormat(Text text, string format, params object[] argp)
    {
        // Formatting happens before the null check, so it runs even without a target. Unlike
        // SetText, nothing here replaces null.
        string s = string.Format(format, argp);
        if (text != null && text.text != s)
        {
            text.text = s;
        }
    }

    public static void SetTextFormat(TextMeshProUGUI text, string format, params object[] argp)
    {
        string s = string.Format(format, argp);
        if (text != null && text.text != s)
        {
            text.text = s;
        }
    }

    public static void SetTextFormat(InputField input, string format, params object[] argp)
    {
        string s = string.Format(format, argp);
        if (input != null && input.text != s)
        {
            input.text = s;
        }
    }

    /// <summary>
    /// NaN and infinite values give an empty string, and so do values of 0.01 or less, including
    /// zero and negatives.
    /// </summary>
    public static string RenderTimeout(float timeout)
    {
        // Do not display timeouts which are infinite
        if (float.IsInfinity(timeout) || float.IsNaN(timeout) || float.IsNegativeInfinity(timeout) || float.IsPositiveInfinity(timeout))
        {
            return "";
        }
        else if (timeout >= 60)
        {
            // From one minute up, shows whole minutes rounded by the format; 125 seconds gives
            // 2.083 and shows "2m".
            return string.Format("{0:0.}m", timeout / 60);
        }
        else if (timeout >= 1)
        {
            // From 1 up to 60 seconds, shows whole seconds, so 30.4 shows "30".
            return string.Format("{0:0.}", timeout);
        }
        else if (timeout > 0.01f)
        {
            // Below one second, shows one decimal, so 0.46 shows "0.5".
            return string.Format("{0:0.0}", timeout);
        }
        return "";
    }

    /// <summary>
    /// Lowercases everything after the first character, so "hELLO" becomes "Hello"; null or empty
    /// gives an empty string.
    /// </summary>
    public static string UppercaseFirst(string s)
    {
        // Check for empty string.
        if (string.IsNullOrEmpty(s))
        {
            return string.Empty;
        }
        // Return char and concat substring.
        return char.ToUpper(s[0]) + s.Substring(1).ToLower();
    }

    public static void SetSprite(Image image, Sprite sprite)
    {
        if (image != null && image.sprite != sprite)
        {
            image.sprite = sprite;
        }
    }

    public static void SetFillAmount(Image image, float fillAmount, float epsilon = 0.1f)
    {
        // The default epsilon of 0.1 ignores small changes, so going from 0.5 to 0.55 keeps the
        // old fill. Callers that need fine steps pass a smaller epsilon.
        if (image != null && Mathf.Abs(image.fillAmount - fillAmount) > epsilon)
        {
            image.fillAmount = fillAmount;
        }
    }

    public static void SetSizeDelta(RectTransform t, Vector2 sizeDelta, float epsilon = 0.1f)
    {
        if (t != null && Vector2.Distance(t.sizeDelta, sizeDelta) > epsilon)
        {
            t.sizeDelta = sizeDelta;
        }
    }

    public static void SetColor(Image image, Color color, float epsilon = 0.1f)
    {
        if (image == null) return;
        // Colors are compared as RGBA vectors, so with epsilon 0.1 an alpha change from 1 to 0.95
        // alone is ignored.
        Vector4 a = image.color, b = color;
        if (Vector4.Distance(a, b) > epsilon)
        {
            image.color = color;
        }
    }

    public static void SetColor(Text text, Color color, float epsilon = 0.1f)
    {
        if (text == null) return;
        Vector4 a = text.color, b = color;
        if (Vector4.Distance(a, b) > epsilon)
        {
            text.color = color;
        }
    }

    public static void SetColor(TextMeshProUGUI text, Color color, float epsilon = 0.1f)
    {
        if (text == null) return;
        Vector4 a = text.color, b = color;
        if (Vector4.Distance(a, b) > epsilon)
        {
            text.color = color;
        }
    }

    public static void SetColor(SpriteRenderer sprite, Color color, float epsilon = 0.1f)
    {
        if (sprite == null) return;
        Vector4 a = sprite.color, b = color;
        if (Vector4.Distance(a, b) > epsilon)
        {
            sprite.color = color;
        }
    }

    public static void SetAlpha(CanvasGroup canvas, float alpha, float epsilon = 0.001f)
    {
        if (canvas == null) return;
        float a = canvas.alpha, b = alpha;
        // Alpha uses a much finer default epsilon, 0.001, than the color setters do.
        if (Math.Abs(a - b) > epsilon)
        {
            canvas.alpha = alpha;
        }
    }

    public static bool SetTransformPosition(Transform t, Vector3 pos, float epsilon = 0.1f)
    {
        if (t != null && Vector3.Distance(t.position, pos) > epsilon)
        {
            t.position = pos;
            return true;
        }
        return false;
    }

	public static ComponentMemberReader GetComponentMemberReader(Component targetComponent, string fieldName) {
		// A null component or an empty name gives null without touching the cache.
		if (targetComponent == null || string.IsNullOrEmpty(fieldName))
			return null;
		var type = targetComponent.GetType();
		var cacheKey = type.ToString() + "_" + fieldName;
		ComponentMemberReader memberReader = null;
		if (!_cacheGetComponentMemberReader.TryGetValue(cacheKey, out memberReader)) {
			// GetField and GetProperty without binding flags find only public members. A field
			// takes precedence over a property of the same name.
			var fi = type.GetField(fieldName);
			var prop = type.GetProperty(fieldName);
			if (fi != null) {
				// The delegate captures the FieldInfo, so later calls skip the lookup. It reads
				// whichever instance it is given.
				memberReader = delegate(Component instance) {
					return fi.GetValue(instance);
				};
			} else if (prop != null) {
				memberReader = delegate(Component instance) {
					return prop.GetValue(instance, null);
				};
			} else {
				// Missing members return null without a cache entry, so the same lookup repeats on
				// every call.
				return null;
			}
			_cacheGetComponentMemberReader[cacheKey] = memberReader;
		} 
		
		return memberReader;
	}

    // Removes whitespaces and trim
    public static void RemoveUnwantedCrapFromInput(InputField input)
    {
        if(input != null)
        {
            string test = input.text;
            // The regex removes every whitespace character, inner ones too, so " ab c " becomes
            // "abc". The text is reassigned even when unchanged.
            test = test.Trim();
            test = Regex.Replace(test, @"\s", "");
            input.text = test;
        }
    }

    public static void ResetTransform(Transform trans)
    {
        // Unlike the setters above, this does not check for null.
        trans.localPosition = Vector3.zero;
        trans.localScale = Vector3.one;
        trans.localRotation = Quaternion.identity;
    }

    public static void ResetTransform(RectTransform trans)
    {
        trans.localPosition = Vector3.zero;
        trans.localScale = Vector3.one;
        trans.localRotation = Quaternion.identity;
        // This variant also zeroes sizeDelta and anchoredPosition. With anchors stretched from 0
        // to 1, the rect then matches its parent's rect.
        trans.sizeDelta = Vector2.zero;
        trans.anchoredPosition = Vector2.zero;
    }

    public static string ColorToString(Color color)
    {
        // Channels are scaled to 0–255 and truncated, and alpha is dropped, so (1, 0.5, 0) becomes
        // "#FF7F00".
        return string.Format("#{0:X2}{1:X2}{2:X2}", (int)(color.r * 255), (int)(color.g * 255), (int)(color.b * 255));
    }
}
