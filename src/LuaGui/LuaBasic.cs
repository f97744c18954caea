/*
 * Builds Lua-scripted UI elements from prototype GameObjects and holds the shared operations that
 * Lua scripts call on them. Init is the body of each "new<Name>" global: it reads position, size
 * and parent from the Lua stack, clones the prototype, places it and leaves a userdata for Lua.
 * RegisterGuiElement turns the other public static methods into element methods, and each takes
 * the element's GameObject first. AddComponent attaches a Unity component named by a string and
 * exposes the matching LuaComponent<name> helpers on the element.
 */
using UnityEngine;
using System;
using System.Reflection;
using KopiLua;

namespace LuaGui
{
	public class LuaBasic : MonoBehaviour {
		/// <summary>
		/// Tried in order, so a bare or assembly-qualified name wins over the UnityEngine and
		/// UnityEngine.UI guesses.
		/// </summary>
		static readonly string[] componentFormats = { "{0}", "UnityEngine.{0},UnityEngine", "UnityEngine.UI.{0},UnityEngine.UI" };

		/// <summary>
		/// Lua arguments are x, y, w, h and parent at stack slots 1 to 5. The return value of 1 is
		/// the element userdata that InitGuiElement pushes.
		/// </summary>
		public static int Init(Lua.lua_State L, string className, GameObject prototype) {
			float x = (float)(Lua.lua_tonumber(L, 1));
			float y = (float)(Lua.lua_tonumber(L, 2));
			float w = (float)(Lua.lua_tonumber(L, 3));
			float h = (float)(Lua.lua_tonumber(L, 4));
			GameObject parent = (GameObject)(Lua.lua_touserdata(L, 5));

			GameObject p = (GameObject)GameObject.Instantiate(prototype);

			// A parent with a UnityUIBasic becomes the transform parent. A parent with a
			// UnityUIDataCharacter is followed from the canvas. A parent with neither leaves the
			// clone unparented, and a null or destroyed parent puts the clone on the canvas.
			if (parent) {
				if (parent.GetComponent<UnityUIBasic> () != null) {
					p.transform.SetParent (parent.transform);
				} else if (parent.GetComponent<UnityUIDataCharacter> () != null) {
					// The element is not a child of the character here, so it tracks it through
					// fixTargetObject with zero offset.
					p.GetComponent<UnityUIBasic> ().fixTargetObject = parent;
					p.GetComponent<UnityUIBasic> ().offset = new UnityEngine.Vector2 (0.0f, 0.0f);
					p.transform.SetParent (LuaGuiInit.canvas.transform, true);
				}
			} else {
				p.transform.SetParent(LuaGuiInit.canvas.transform, true);
			}

			// Lua's y grows downward, so y = 20 becomes localPosition.y = -20.
			p.transform.localPosition = new Vector3 (x, -y, 0);
			// If either w or h is 0, the prototype's own size is kept.
			if (w != 0 && h != 0) {
				p.GetComponent<RectTransform> ().sizeDelta = new Vector2 (w, h);
			}
			// Scale is reset after reparenting, so the clone keeps unit scale under any canvas
			// scaling.
			p.transform.localScale = new Vector3(1f,1f,1f);
			LuaGuiInit.InitGuiElement (L, p, className);
			return 1;
		}

		public static void SetParent(GameObject obj, GameObject parent) {
			// A parent with neither component is ignored. A character parent changes only the
			// follow target and not the transform parent.
			if (parent.GetComponent<UnityUIBasic> () != null) {
				obj.transform.SetParent (parent.transform);
			}
			else if (parent.GetComponent<UnityUIDataCharacter> () != null) {
				obj.GetComponent<UnityUIBasic> ().fixTargetObject = parent;
				obj.GetComponent<UnityUIBasic> ().offset = new UnityEngine.Vector2 (0.0f, 0.0f);
			}
		}

		public static void SetParentOffset(GameObject obj, int x, int y) {
			// Ints from Lua become the follow offset, so this only has effect on elements that
			// follow a character.
			obj.GetComponent<UnityUIBasic> ().offset = new UnityEngine.Vector2(x, y);
		}

		public static void SetPosition(GameObject obj, float x, float y) {
			obj.transform.localPosition = new Vector3 (x, -y, 0);
		}

		public static void SetDimension(GameObject obj, float width, float height) {
			obj.GetComponent<RectTransform> ().sizeDelta = new Vector2 (width, height);
		}

		public static float GetWidth(GameObject obj) {
			return obj.GetComponent<RectTransform> ().sizeDelta.x;
		}

		public static float GetHeight(GameObject obj) {
			return obj.GetComponent<RectTransform> ().sizeDelta.y;
		}

		public static void SetAlignment(GameObject obj, string horizontal, string vertical)
		{
			// Unknown or missing strings fall back to left and top, the (0, 1) anchor.
			float x = 0.0f;
			float y = 1.0f;
			if (horizontal == "center") {
				x = 0.5f;
			}
			else if (horizontal == "right") {
				x = 1.0f;
			}
			if (vertical == "middle") {
				y = 0.5f;
			}
			else if (vertical == "bottom") {
				y = 0.0f;
			}
			// Setting the min and max anchors equal makes a point anchor, so the size stays fixed
			// and does not stretch. For example, "center" and "middle" gives (0.5, 0.5).
			obj.GetComponent<RectTransform> ().anchorMin = new UnityEngine.Vector2 (x, y);
			obj.GetComponent<RectTransform> ().anchorMax = new UnityEngine.Vector2 (x, y);
		}

		public static void SetPivot(GameObject obj, string horizontal, string vertical)
		{
			float x = 0.0f;
			float y = 1.0f;
			if (horizontal == "center") {
				x = 0.5f;
			}
			else if (horizontal == "right") {
				x = 1.0f;
			}
			if (vertical == "middle") {
				y = 0.5f;
			}
			else if (vertical == "bottom") {
				y = 0.0f;
			}
			// This uses the same string mapping as SetAlignment, applied to the pivot.
			obj.GetComponent<RectTransform> ().pivot = new UnityEngine.Vector2 (x, y);
		}

		private static Type FindComponentTypeByName(string component) {
			foreach (string format in componentFormats) {
				// For example, "Outline" fails as "Outline" and as
				// "UnityEngine.Outline,UnityEngine", then resolves as
				// "UnityEngine.UI.Outline,UnityEngine.UI".
				Type type = Type.GetType(string.Format(format, component));
				if (type != null) {
					return type;
				}
			}
			Debug.LogErrorFormat("component not found: {0}", component);
			return null;
		}

		public static void AddComponent(GameObject obj, string component, Lua.lua_State L) {
			Type componentType = FindComponentTypeByName(component);

			// Calls the parameterless generic GameObject.AddComponent<T>() through reflection,
			// because the type is only known at runtime.
			obj.GetType().GetMethod("AddComponent", new Type[] {}).MakeGenericMethod(new Type[] {componentType}).Invoke(obj, new object[] {});

			// Helpers come from a class named by convention. For example, "Shadow" loads
			// LuaGui.LuaComponentShadow and its SetShadowPosition and SetShadowAlpha methods.
			MethodInfo[] customFunctions = Type.GetType("LuaGui.LuaComponent" + component).GetMethods(BindingFlags.Public | BindingFlags.Static);

			Lua.lua_getmetatable(L, 1);
			foreach (MethodInfo value in customFunctions)
			{
				MethodInfo method = value;
				// Each helper is stored under its C# method name, and each closure binds its own
				// MethodInfo.
				Lua.lua_pushstring(L, (Lua.CharPtr)value.Name);
				Lua.lua_pushcfunction(L, a => LuaGuiUtils.DoFunction(L, method));
				Lua.lua_settable(L, -3);
			}
			Lua.lua_setfield(L, -1, (Lua.CharPtr)"__index");
		}

		public static void SetColor(GameObject obj, int red, int green, int blue, int alpha) {
			if (obj.GetComponent<UnityEngine.UI.Image>() != null) {
				// Channels are 0 to 255 and are divided by 255, so (255, 128, 0, 255) gives about
				// (1, 0.5, 0, 1). An Image takes precedence over a Text.
				obj.GetComponent<UnityEngine.UI.Image>().color = new Color(red / 255f, green / 255f, blue / 255f, alpha / 255f);
			} else if (obj.GetComponent<UnityEngine.UI.Text>() != null) {
				obj.GetComponent<UnityEngine.UI.Text>().color = new Color(red / 255f, green / 255f, blue / 255f, alpha / 255f);
			}
		}

		public static void SetImage(GameObject obj, string name) {
			if (obj.GetComponent<UnityEngine.UI.Image> () != null) {
				// The sprite is looked up by name. If the element itself has no Image, the first
				// child's Image gets the sprite instead.
				obj.GetComponent<UnityEngine.UI.Image> ().sprite = UnityUISprites.Instance.GetByName (name);
			} else if (obj.transform.childCount > 0 && obj.transform.GetChild (0) && obj.transform.GetChild (0).GetComponent<UnityEngine.UI.Image> ()) {
				obj.transform.GetChild (0).GetComponent<UnityEngine.UI.Image> ().sprite = UnityUISprites.Instance.GetByName (name);
			}
		}

		public static void SetMaterial(GameObject obj, string name) {
			Debug.Log (name);
		}

		public static void SetShader(GameObject obj, string name) {
			if (obj.GetComponent<UnityEngine.UI.Image>() != null) {
				// Each call creates a new Material from the shader found by name.
				obj.GetComponent<UnityEngine.UI.Image>().material = new Material(Shader.Find(name));
			}
		}

		public static void SetImageType(GameObject obj, string type) {
			if (obj.GetComponent<UnityEngine.UI.Image>() != null) {
				// An unrecognised type string leaves the current image type unchanged.
				if (type == "simple") {
					obj.GetComponent<UnityEngine.UI.Image>().type = UnityEngine.UI.Image.Type.Simple;
				} else if (type == "filled") {
					obj.GetComponent<UnityEngine.UI.Image>().type = UnityEngine.UI.Image.Type.Filled;
				} else if (type == "tiled") {
					obj.GetComponent<UnityEngine.UI.Image>().type = UnityEngine.UI.Image.Type.Tiled;
				}
			}
		}

		public static void SetImageFillAmount(GameObject obj, float fillAmount) {
			if (obj.GetComponent<UnityEngine.UI.Image>() != null) {
				obj.GetComponent<UnityEngine.UI.Image>().fillAmount = fillAmount;
			}
		}

		public static void SetImageFillMethod(GameObject obj, string fillMethod) {
			if (obj.GetComponent<UnityEngine.UI.Image>() != null) {
				// An unrecognised method string leaves the current fill method unchanged.
				if (fillMethod == "horizontal") {
					obj.GetComponent<UnityEngine.UI.Image>().fillMethod = UnityEngine.UI.Image.FillMethod.Horizontal;
				} else if (fillMethod == "vertical") {
					obj.GetComponent<UnityEngine.UI.Image>().fillMethod = UnityEngine.UI.Image.FillMethod.Vertical;
				} else if (fillMethod == "rad180") {
					obj.GetComponent<UnityEngine.UI.Image>().fillMethod = UnityEngine.UI.Image.FillMethod.Radial180;
				} else if (fillMethod == "rad360") {
					obj.GetComponent<UnityEngine.UI.Image>().fillMethod = UnityEngine.UI.Image.FillMethod.Radial360;
				} else if (fillMethod == "rad90") {
					obj.GetComponent<UnityEngine.UI.Image>().fillMethod = UnityEngine.UI.Image.FillMethod.Radial90;
				}
			}
		}

		public static void Show(GameObject obj) {
			obj.gameObject.SetActive (true);
		}

		public static void Hide(GameObject obj) {
			obj.gameObject.SetActive (false);
		}
		
		public static void Toggle(GameObject obj) {
			// Flips only the element's own flag, so an element under an inactive parent stays
			// hidden after a toggle.
			obj.gameObject.SetActive (!obj.gameObject.activeSelf);
		}
		
		public static void Clear(GameObject obj) {
			// Unity's null check lets Lua call Clear on an element that is already destroyed.
			// Destroy takes effect at the end of the frame.
			if (obj && obj.gameObject) {
				Destroy(obj.gameObject);
			}
		}
	}
}
