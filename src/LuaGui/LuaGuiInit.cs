/*
 * Owns the Lua state that drives the GUI and connects it to Unity's frame loop. Start opens the
 * state, extends package.path, registers the C# globals, chooses the canvas and registers one
 * constructor per prototype. The first Update then runs luaFile and its OnLoad, and key and mouse
 * presses go to OnKeyHit and OnMouseHit. LateUpdate calls OnUpdate and flushes the static debug
 * buffer to the log. OnDestroy and Reload call the script's OnDestroy before closing the state,
 * and Reload rebuilds everything through Start.
 */
using UnityEngine;
using System.Collections;
using KopiLua;
using System;
using System.Reflection;
using Debug = UnityEngine.Debug;

namespace LuaGui
{
	public class LuaGuiInit : MonoBehaviour {
		public GameObject targetParent;
		/// <summary>
		/// Static, so LuaBasic.Init parents new elements here, and the instance whose Start ran
		/// last decides it.
		/// </summary>
		public static GameObject canvas;
		public GameObject[] prototypes;
		
		/// <summary>
		/// Filled by Lua_Debug and by checkbox call errors, then written to the log and cleared in
		/// LateUpdate.
		/// </summary>
		public static string debug;

		public string luaFile;
		public GameObject targetObject;
		public string className;

		public Lua.lua_State L;

		/// <summary>
		/// Makes luaFile and OnLoad run once, on the first Update after Start. Reload clears the
		/// flag so they run again.
		/// </summary>
		bool isLuaLoadFunctionCalled = false;

		void Start () {
			L = Lua.lua_open();
			Lua.luaopen_base(L); 
			Lua.luaL_openlibs(L);
			// the error handler at stack slot 1 that every lua_pcall names: it hands the message back
			Lua.lua_pushcfunction(L, a => 1);
			SetLuaPackagePath(L, Application.streamingAssetsPath + "/gui/?.lua");

			// all custom cs functions go here
			Lua.lua_register(L, (Lua.CharPtr)"Debug", new Lua.lua_CFunction(Lua_Debug));
			Lua.lua_register(L, (Lua.CharPtr)"ClearDebug", new Lua.lua_CFunction(Lua_ClearDebug));
			// get screen size
			Lua.lua_register(L, (Lua.CharPtr)"GetScreenWidth", new Lua.lua_CFunction(Lua_ScreenWidth));
			Lua.lua_register(L, (Lua.CharPtr)"GetScreenHeight", new Lua.lua_CFunction(Lua_ScreenHeight));
			// mod path
			Lua.lua_register(L, (Lua.CharPtr)"GetModPath", new Lua.lua_CFunction(Lua_ModPath));
			// reload
			Lua.lua_register(L, (Lua.CharPtr)"ReloadLUA", new Lua.lua_CFunction(Lua_ReloadLUA));
			// check chat mode
			Lua.lua_register(L, (Lua.CharPtr)"IsChatMode", new Lua.lua_CFunction(Lua_ChatMode));
			// check UI mode
			Lua.lua_register(L, (Lua.CharPtr)"IsUIMode", new Lua.lua_CFunction(Lua_UIMode));
			
			if (targetParent) { canvas = targetParent; } else { canvas = this.gameObject; }
			
			// Each non-null prototype registers under its GameObject name, so a prototype named
			// "Button" gives Lua a global newButton.
			foreach (GameObject o in prototypes) {
				if (o) { RegisterGuiElement(L, o.name, o); }
			}
		}
		
		void Update () {
			if (!isLuaLoadFunctionCalled) {
				LuaGuiUtils.DoFile(L, luaFile);
				LuaGuiUtils.CallFunction(L, "OnLoad", targetObject, className);
				isLuaLoadFunctionCalled = true;
			}
			// check shift key and alt key pressed or not
			bool shiftHold = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
			bool altHold = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);

			if (Input.anyKeyDown) {
				for (int i = 0; i < 512; i++) {
					if (Input.GetKeyDown((KeyCode)i)) {
						// mouse buttons
						if (i >= 323 && i <= 329) {
							// Button codes start at 323, so 323 reports button 0. Y is flipped to
							// a top-left origin: on a screen 1080 high, mouse y 1000 becomes 80.
							LuaGuiUtils.CallCustomFunction(L, "OnMouseHit", new object[] {i - 323, (int)Input.mousePosition.x, Screen.height - (int)Input.mousePosition.y});
						} else {		// key press
							// Sends the key's name, its numeric code, and the Shift and Alt states
							// read before the loop.
							LuaGuiUtils.CallCustomFunction(L, "OnKeyHit", new object[] {((KeyCode)i).ToString(), i, shiftHold, altHold});
						}
					}
				}
			}
		}

		void LateUpdate() {
			LuaGuiUtils.CallFunction(L, "OnUpdate", null, "");
			// Debug text collected since the last flush goes out as one log entry per frame.
			if (!string.IsNullOrEmpty(debug)) {
				Debug.Log(debug);
				debug = "";
			}
		}

		void OnDestroy() {
			LuaGuiUtils.CallFunction (L, "OnDestroy", null, "");
			Lua.lua_close (L);
			L = null;
		}

		public void Reload() {
			LuaGuiUtils.CallFunction (L, "OnDestroy", null, "");
			Lua.lua_close (L);
			L = Lua.lua_open ();
			LuaGuiUtils.luaCode = new Hashtable ();
			isLuaLoadFunctionCalled = false;
			// Rerunning Start registers the globals, package path, canvas and constructors again
			// on the new state.
			Start ();
		}

		public void CallLuaFunction(string name) {
			LuaGuiUtils.CallFunction (L, name, null, "");
		}

		// Functions are implemented here
		public int Lua_Debug(Lua.lua_State L) {
			string debugText = Lua.lua_tostring(L, 1).ToString();
			// Wraps the text in a color rich-text tag and adds a newline, then builds up until
			// LateUpdate logs it.
			debug += "<color=f00>" + debugText + "</color>\n";
			return 0;
		}
		
		public int Lua_ClearDebug(Lua.lua_State L) {
			debug = "";
			return 0;
		}

		private void SetLuaPackagePath(Lua.lua_State L, string path)
		{
			// package.path = package.path .. PATH
			Lua.lua_getglobal(L, (Lua.CharPtr)"package");
			// Stack: package, then package.path. The old path is popped, the extended string is
			// set into package, and package is popped, leaving the stack as it was.
			Lua.lua_getfield(L, -1, (Lua.CharPtr)"path");
			string cur_path = Lua.lua_tostring(L, -1).ToString();
			// For example, a path "./?.lua" becomes "./?.lua;<streamingAssets>/gui/?.lua", so
			// require("menu") also finds gui/menu.lua.
			cur_path += ";" + path;
			Lua.lua_pop(L, 1);
			Lua.lua_pushstring(L, (Lua.CharPtr)cur_path);
			Lua.lua_setfield(L, -2, (Lua.CharPtr)"path");
			Lua.lua_pop(L, 1);
		}

		public int Lua_ScreenWidth(Lua.lua_State L) {
			Lua.lua_pushinteger(L, Screen.width);
			return 1;
		}

		public int Lua_ScreenHeight(Lua.lua_State L) {
			Lua.lua_pushinteger(L, Screen.height);
			return 1;
		}

		public int Lua_ModPath(Lua.lua_State L) {
			// Unlike the package path, this points at the gui/lua/ subfolder and ends with a
			// slash.
			Lua.lua_pushfstring(L, (Lua.CharPtr)(Application.streamingAssetsPath + "/gui/lua/"));
			return 1;
		}

		public int Lua_ReloadLUA(Lua.lua_State L) {
			// The reload is deferred through Invoke, so the state is not closed while the calling
			// Lua function is still running on it.
			Invoke ("Reload", 0f);
			return 0;
		}

		public int Lua_ChatMode(Lua.lua_State L) {
			// Convert.ToInt32 turns the bool into the 1 or 0 that lua_pushboolean takes.
			Lua.lua_pushboolean(L, Convert.ToInt32(InputMode.Instance.IsChatEnabled));
			return 1;
		}

		public int Lua_UIMode(Lua.lua_State L) {
			Lua.lua_pushboolean(L, Convert.ToInt32(InputMode.Instance.IsUiEnabled));
			return 1;
		}

		// register and init
		public static void InitGuiElement(Lua.lua_State L, GameObject obj, string className) {
			// The userdata stays on the stack as the value that LuaBasic.Init returns.
			Lua.lua_pushlightuserdata(L, obj);
			Lua.luaL_getmetatable(L, (Lua.CharPtr)"luaL_LuaBasic");
			Lua.lua_setmetatable(L, -2);
		}

		public static void RegisterGuiElement(Lua.lua_State L, string className, GameObject prototype) {
			string cName = className;
			// The closure binds this prototype, so each newX global clones its own prototype.
			Lua.lua_register(L, (Lua.CharPtr)("new" + cName), new Lua.lua_CFunction(a => LuaBasic.Init(L, cName, prototype)));

			// If the name is already registered, this pushes the existing table. All prototypes
			// therefore share one metatable, and a later class can overwrite a method of the same
			// name.
			Lua.luaL_newmetatable(L, (Lua.CharPtr)"luaL_LuaBasic");
			// Methods go into this copy. The copy is then stored as the table's own __index, and
			// the remaining reference is popped.
			Lua.lua_pushvalue(L, -1);

			MethodInfo[] luaBasicFunctions = Type.GetType("LuaGui.LuaBasic").GetMethods(BindingFlags.Public | BindingFlags.Static);

			// default luaBasic functions
			foreach (MethodInfo value in luaBasicFunctions)
			{
				if (value.Name == "Init") continue;		// the init method is especially for the Lua part
				MethodInfo method = value;
				Lua.lua_pushcfunction(L, a => LuaGuiUtils.DoFunction(L, method));
				Lua.lua_setfield(L, -2, (Lua.CharPtr) value.Name);
			}

			// specific LuaBasic section, like button and text
			if (prototype) {
				// For example, a prototype named "Button" loads LuaGui.LuaButton and so adds
				// OnButtonClick.
				MethodInfo[] customFunctions = Type.GetType("LuaGui.Lua" + className).GetMethods(BindingFlags.Public | BindingFlags.Static);
				foreach (MethodInfo value in customFunctions)
				{
					MethodInfo method = value;
					Lua.lua_pushcfunction(L, a => LuaGuiUtils.DoFunction(L, method));
					Lua.lua_setfield(L, -2, (Lua.CharPtr) value.Name);
				}
			}
			Lua.lua_setfield(L, -2, (Lua.CharPtr)"__index");
			Lua.lua_pop(L, 1);
		}
	}
}
