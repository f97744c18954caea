/*
 * Connects Lua scripts run by KopiLua to Unity GUI objects. DoFile loads script text from the
 * streaming assets folder and runs it. CallFunction and CallCustomFunction call a named global Lua
 * function, and CallFunction can first push a GameObject as light userdata. RegisterGameElement
 * gives that userdata a metatable holding wrappers for the public static methods of a matching
 * LuaGui class. Each wrapper goes through DoFunction, which turns Lua stack values into C#
 * arguments by reflection and pushes the return value back. Error paths append the message to
 * LuaGuiInit.debug and log it.
 */
using System.IO;
using System.Reflection;
using System.Collections;
using UnityEngine;
using KopiLua;

using static KopiLua.Lua;

namespace LuaGui
{
	public class LuaGuiUtils : MonoBehaviour
	{
		/// <summary>
		/// Cache of script text keyed by file name. DoFile fills an entry on first use and reads it
		/// afterwards, so later edits to the file on disk are not seen while the entry remains.
		/// </summary>
		public static Hashtable luaCode = new Hashtable();

		/// <summary>
		/// Returns null for nil, lowercase true or false for booleans, and the value itself for
		/// numbers and strings. Tables, functions, userdata and threads return only their type
		/// name.
		/// </summary>
		public static string ToReadableString(lua_State env, int i)
		{
			switch (lua_type(env, i))
			{
				case LUA_TNIL:
					return null;
				case LUA_TBOOLEAN:
					return string.Format("{0}", lua_toboolean(env, i) != 0).ToLower();
				case LUA_TLIGHTUSERDATA:
					return string.Format("lightuserdata");
				case LUA_TNUMBER:
					return string.Format("{0}", lua_tonumber(env, i));
				case LUA_TSTRING:
					return string.Format("{0}", lua_tostring(env, i));
				case LUA_TTABLE:
					return string.Format("table");
				case LUA_TFUNCTION:
					return string.Format("function");
				case LUA_TUSERDATA:
					return string.Format("userdata");
				case LUA_TTHREAD:
					return string.Format("thread");
				default:
					return string.Format("unknown");
			}
		}

		public static void CallFunction(lua_State L, string funcName, GameObject obj = null, string name = "")
		{
			try
			{
				int i = 0;

				// Pushes the global. When it is not a function, the else branch pops it so the
				// stack stays balanced.
				lua_getglobal(L, funcName);

				if (lua_isfunction(L, -1))
				{
					if (obj)
					{
						// The userdata must sit directly under the metatable that
						// RegisterGameElement pushes, because that method attaches the metatable
						// to the value at index -2.
						lua_pushlightuserdata(L, obj);

						RegisterGameElement(L, obj, name);
						i = 1;
					}

					if (lua_pcall(L, i, 0, 1) != 0)
					{
						string s = ToReadableString(L, -1);
						lua_pop(L, 1);

						LuaGuiInit.debug += s;

						Debug.LogError(s);
					}
				}
				else
				{
					lua_pop(L, 1);
				}
			}
			catch (LuaException e)
			{
				int i = lua_gettop(L);
				string s = (i > 0)? ToReadableString(L, i): "no message on stack, " + e.Message;
				if (i > 1)
					lua_pop(L, 1);

				LuaGuiInit.debug += s;

				Debug.LogError(s);
			}
		}

		public static void CallCustomFunction(lua_State L, string funcName, params object[] objects)
		{
			try
			{
				int i = 0;

				lua_getglobal(L, funcName);

				if (lua_isfunction(L, -1))
				{
					// Only Int32, String and Boolean values are pushed, and booleans go in as 1 or
					// 0.
					foreach (var o in objects)
					{
						string type = ((object) o.GetType()).ToString();

						if (type == "System.Int32")
						{
							lua_pushinteger(L, (int) o);
						}
						else if (type == "System.String")
						{
							lua_pushstring(L, (string) o);
						}
						else if (type == "System.Boolean")
						{
							lua_pushboolean(L, System.Convert.ToInt32(o));
						}

						i++;
					}

					if (lua_pcall(L, i, 0, 1) != 0)
					{
						string s = ToReadableString(L, -1);
						lua_pop(L, 1);

						LuaGuiInit.debug += s;

						Debug.LogError(s);
					}
				}
				else
				{
					lua_pop(L, 1);
				}
			}
			catch (LuaException e)
			{
				int i = lua_gettop(L);
				string s = (i > 0)? ToReadableString(L, i): "no message on stack, " + e.Message;
				if (i > 1)
					lua_pop(L, 1);

				LuaGuiInit.debug += s;

				Debug.LogError(s);
			}
		}

		public static void DoFile(lua_State L, string fileName)
		{
			if (luaCode[fileName] == null)
			{
				StreamReader reader = new StreamReader(Path.Combine(Application.streamingAssetsPath, "gui/lua/" + fileName));

				luaCode.Add(fileName, reader.ReadToEnd());
				reader.Close();
			}

			// Compiles the text without running it. On a syntax error the message is popped and
			// logged, and nothing runs.
			if (luaL_loadstring(L, (string) luaCode[fileName]) != 0)
			{
				string s = ToReadableString(L, -1);
				lua_pop(L, 1);

				LuaGuiInit.debug += s;

				Debug.LogError(s);
				return;
			}

			try
			{
				lua_pcall(L, 0, 0, 1);
			}
			catch (LuaException e)
			{
				int i = lua_gettop(L);
				string s = (i > 0)? ToReadableString(L, i): "no message on stack, " + e.Message;
				if (i > 1)
					lua_pop(L, 1);

				LuaGuiInit.debug += s;

				Debug.LogError(s);
			}
		}

		public static int DoFunction(lua_State L, MethodInfo method)
		{
			try
			{
				ParameterInfo[] parameters = method.GetParameters();
				object[] objects = new object[parameters.Length];

				// Lua argument i+1 feeds parameter i, matched by type name. A lua_State parameter
				// receives L but still uses up a stack position, and parameters of other types
				// stay null.
				for (int i = 0; i < parameters.Length; i++)
				{
					if (parameters[i].ParameterType.Name == "Int32")
					{
						objects[i] = (int) lua_tointeger(L, i + 1);
					}
					else if (parameters[i].ParameterType.Name == "Single")
					{
						objects[i] = (float) lua_tonumber(L, i + 1);
					}
					else if (parameters[i].ParameterType.Name == "Double")
					{
						objects[i] = (double) lua_tonumber(L, i + 1);
					}
					else if (parameters[i].ParameterType.Name == "Boolean")
					{
						objects[i] = (bool) (lua_toboolean(L, i + 1) == 1);
					}
					else if (parameters[i].ParameterType.Name == "String")
					{
						objects[i] = lua_tostring(L, i + 1).ToString();
					}
					else if (parameters[i].ParameterType.Name == "GameObject")
					{
						objects[i] = (GameObject) (object) lua_touserdata(L, i + 1);
					}
					else if (parameters[i].ParameterType.Name == "lua_State")
					{
						objects[i] = L;
					}
				}

				object result = method.Invoke(null, objects);

				// The returned int tells Lua how many values were pushed: 0 for void or
				// unsupported return types, 1 otherwise. For example, a float 0.5 goes through
				// ToString as "0.5" and float.Parse before it is pushed.
				if (method.ReturnType.Name == "Void")
				{
					return 0;
				}
				else
				{
					if (method.ReturnType.Name == "Int32")
					{
						lua_pushinteger(L, int.Parse(result.ToString()));
					}
					else if (method.ReturnType.Name == "Single")
					{
						lua_pushnumber(L, float.Parse(result.ToString()));
					}
					else if (method.ReturnType.Name == "Double")
					{
						lua_pushnumber(L, double.Parse(result.ToString()));
					}
					else if (method.ReturnType.Name == "Boolean")
					{
						lua_pushboolean(L, (result.ToString() == "True")? 1 : 0);
					}
					else if (method.ReturnType.Name == "String")
					{
						lua_pushstring(L, (string) result.ToString());
					}
					else
					{
						return 0;
					}

					return 1;
				}
			}
			catch (System.Exception e)
			{
				// Exceptions from argument conversion or the invoked method are logged, and the
				// Lua caller gets no results.
				Debug.LogException(e);
			}

			return 0;
		}

		public static void RegisterGameElement(lua_State L, GameObject obj, string name = "")
		{
			// Pushes the shared registry metatable. Methods are added to it as fields, so fields
			// from earlier registrations stay unless a later one uses the same name.
			luaL_getmetatable(L, "luaL_LuaBasic");

			if (obj)
			{
				System.Type scriptType;

				// Without a name, the class is found from the object name, so an object named Text
				// maps to LuaGui.LuaText.
				if (name != "")
				{
					scriptType = System.Type.GetType("LuaGui." + name);
				}
				else
				{
					scriptType = System.Type.GetType("LuaGui.Lua" + obj.name);
				}

				foreach (MethodInfo m in scriptType.GetMethods(BindingFlags.Public | BindingFlags.Static))
				{
					MethodInfo method = m;

					lua_pushcfunction(L, (lua_State state) =>
					{
						return DoFunction(L, method);
					});

					lua_setfield(L, -2, m.Name);
				}
			}

			lua_setmetatable(L, -2);
		}
	}
}
