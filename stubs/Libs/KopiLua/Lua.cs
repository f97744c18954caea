// Stand-in for KopiLua (a C# port of Lua with Lua's C API as static methods of KopiLua.Lua): only
// the members LuaGui calls, handing on to the native Lua 5.4 of the KeraLua package. Where KopiLua's
// managed objects and delegates don't cross into native code, lua_State keeps the bridges: a light
// userdata is a handle into a table of the objects pushed, and a lua_CFunction is kept alive for as
// long as its state. A failed lua_pcall throws LuaException with the error message left on top of
// the stack, which is what the callers' catch blocks read.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using NativeLua = KeraLua.Lua;

namespace KopiLua
{
	public class Lua
	{
		public const int LUA_TNIL = 0;
		public const int LUA_TBOOLEAN = 1;
		public const int LUA_TLIGHTUSERDATA = 2;
		public const int LUA_TNUMBER = 3;
		public const int LUA_TSTRING = 4;
		public const int LUA_TTABLE = 5;
		public const int LUA_TFUNCTION = 6;
		public const int LUA_TUSERDATA = 7;
		public const int LUA_TTHREAD = 8;

		public delegate int lua_CFunction(lua_State L);

		/// <summary>
		/// A Lua state.
		/// </summary>
		public class lua_State
		{
			internal readonly NativeLua native;
			internal readonly Dictionary<object, IntPtr> handleOf = new Dictionary<object, IntPtr>(ReferenceEqualityComparer.Instance);
			internal readonly List<object> objects = new List<object>();
			internal readonly List<KeraLua.LuaFunction> functions = new List<KeraLua.LuaFunction>();

			internal lua_State(NativeLua native)
			{
				this.native = native;
				native.Encoding = Encoding.UTF8;
			}

			internal void Free()
			{
				native.Close();
				handleOf.Clear();
				objects.Clear();
				functions.Clear();
			}
		}

		/// <summary>
		/// A C string as KopiLua passes it; made from a string where one is given.
		/// </summary>
		public class CharPtr
		{
			readonly string chars;

			public CharPtr(string chars)
			{
				this.chars = chars;
			}

			public static implicit operator CharPtr(string chars)
			{
				return chars == null ? null : new CharPtr(chars);
			}

			public override string ToString()
			{
				return chars;
			}
		}

		public class LuaException : Exception
		{
			public LuaException(string message) : base(message)
			{
			}
		}

		// lua_pcall calls under way, on any state, and the states closed meanwhile
		static int running;
		static readonly List<lua_State> closedWhileRunning = new List<lua_State>();

		// state

		public static lua_State lua_open()
		{
			return new lua_State(new NativeLua(false));
		}

		/// <summary>
		/// A state closed from inside a call (a C function that Lua called) is freed only when no
		/// lua_pcall is under way, so native Lua never returns into a freed state.
		/// </summary>
		public static void lua_close(lua_State L)
		{
			if (running > 0)
			{
				closedWhileRunning.Add(L);
			}
			else
			{
				L.Free();
			}
		}

		/// <summary>
		/// Opens the base library, which KeraLua opens only together with the other standard ones
		/// (as luaL_openlibs does, so the callers' luaL_openlibs after it changes nothing).
		/// </summary>
		public static int luaopen_base(lua_State L)
		{
			L.native.OpenLibs();
			return 0;
		}

		public static void luaL_openlibs(lua_State L)
		{
			L.native.OpenLibs();
		}

		// loading and calling

		public static int luaL_loadstring(lua_State L, CharPtr s)
		{
			return (int)L.native.LoadString(s.ToString());
		}

		/// <summary>
		/// Calls the function below the nargs arguments; on an error the message is left on top of
		/// the stack and LuaException is thrown.
		/// </summary>
		public static int lua_pcall(lua_State L, int nargs, int nresults, int errfunc)
		{
			if (running == 0)
			{
				foreach (lua_State closed in closedWhileRunning)
				{
					closed.Free();
				}
				closedWhileRunning.Clear();
			}
			KeraLua.LuaStatus status;
			running++;
			try
			{
				status = L.native.PCall(nargs, nresults, errfunc);
			}
			finally
			{
				running--;
			}
			if (status != KeraLua.LuaStatus.OK)
			{
				throw new LuaException("lua_pcall: " + status);
			}
			return 0;
		}

		public static void lua_register(lua_State L, CharPtr n, lua_CFunction f)
		{
			lua_pushcfunction(L, f);
			L.native.SetGlobal(n.ToString());
		}

		/// <summary>
		/// f is handed the state it was pushed on. A .NET exception must not unwind through native
		/// Lua, so one thrown by f is logged and the call returns no results.
		/// </summary>
		public static void lua_pushcfunction(lua_State L, lua_CFunction f)
		{
			KeraLua.LuaFunction function = p =>
			{
				try
				{
					return f(L);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					return 0;
				}
			};
			L.functions.Add(function);
			L.native.CheckStack(1);
			L.native.PushCFunction(function);
		}

		// stack

		public static int lua_gettop(lua_State L)
		{
			return L.native.GetTop();
		}

		public static void lua_pop(lua_State L, int n)
		{
			L.native.Pop(n);
		}

		public static void lua_pushvalue(lua_State L, int idx)
		{
			L.native.CheckStack(1);
			L.native.PushCopy(idx);
		}

		public static int lua_type(lua_State L, int idx)
		{
			return (int)L.native.Type(idx);
		}

		public static bool lua_isfunction(lua_State L, int idx)
		{
			return L.native.IsFunction(idx);
		}

		// push

		public static void lua_pushstring(lua_State L, CharPtr s)
		{
			L.native.CheckStack(1);
			if (s == null)
			{
				L.native.PushNil();
			}
			else
			{
				L.native.PushString(s.ToString());
			}
		}

		/// <summary>
		/// Pushes the format with "%%" read as "%"; the callers give no further arguments.
		/// </summary>
		public static CharPtr lua_pushfstring(lua_State L, CharPtr fmt)
		{
			string s = fmt.ToString().Replace("%%", "%");
			lua_pushstring(L, s);
			return s;
		}

		public static void lua_pushinteger(lua_State L, int n)
		{
			L.native.CheckStack(1);
			L.native.PushInteger(n);
		}

		public static void lua_pushnumber(lua_State L, double n)
		{
			L.native.CheckStack(1);
			L.native.PushNumber(n);
		}

		public static void lua_pushboolean(lua_State L, int b)
		{
			L.native.CheckStack(1);
			L.native.PushBoolean(b != 0);
		}

		/// <summary>
		/// The same object always gets the same handle, so Lua sees it as the same value; null is
		/// NULL.
		/// </summary>
		public static void lua_pushlightuserdata(lua_State L, object p)
		{
			IntPtr handle = IntPtr.Zero;
			if (p != null && !L.handleOf.TryGetValue(p, out handle))
			{
				L.objects.Add(p);
				handle = new IntPtr(L.objects.Count);
				L.handleOf.Add(p, handle);
			}
			L.native.CheckStack(1);
			L.native.PushLightUserData(handle);
		}

		// read

		public static double lua_tonumber(lua_State L, int idx)
		{
			return L.native.ToNumber(idx);
		}

		/// <summary>
		/// A number with a fraction is cut towards zero.
		/// </summary>
		public static int lua_tointeger(lua_State L, int idx)
		{
			return L.native.IsInteger(idx) ? (int)L.native.ToInteger(idx) : (int)L.native.ToNumber(idx);
		}

		public static int lua_toboolean(lua_State L, int idx)
		{
			return L.native.ToBoolean(idx) ? 1 : 0;
		}

		/// <summary>
		/// Strings and numbers (a number is turned into a string in place); null for anything else.
		/// </summary>
		public static CharPtr lua_tostring(lua_State L, int idx)
		{
			return L.native.ToString(idx, false);
		}

		/// <summary>
		/// The object pushed as light userdata, or null.
		/// </summary>
		public static object lua_touserdata(lua_State L, int idx)
		{
			if (L.native.Type(idx) != KeraLua.LuaType.LightUserData)
			{
				return null;
			}
			long handle = L.native.ToUserData(idx).ToInt64();
			return (handle > 0 && handle <= L.objects.Count) ? L.objects[(int)handle - 1] : null;
		}

		// tables and metatables

		public static void lua_getglobal(lua_State L, CharPtr name)
		{
			L.native.CheckStack(1);
			L.native.GetGlobal(name.ToString());
		}

		public static void lua_getfield(lua_State L, int idx, CharPtr k)
		{
			L.native.CheckStack(1);
			L.native.GetField(idx, k.ToString());
		}

		public static void lua_setfield(lua_State L, int idx, CharPtr k)
		{
			L.native.SetField(idx, k.ToString());
		}

		public static void lua_settable(lua_State L, int idx)
		{
			L.native.SetTable(idx);
		}

		public static int lua_getmetatable(lua_State L, int objindex)
		{
			L.native.CheckStack(1);
			return L.native.GetMetaTable(objindex) ? 1 : 0;
		}

		public static int lua_setmetatable(lua_State L, int objindex)
		{
			L.native.SetMetaTable(objindex);
			return 1;
		}

		public static int luaL_newmetatable(lua_State L, CharPtr tname)
		{
			L.native.CheckStack(1);
			return L.native.NewMetaTable(tname.ToString()) ? 1 : 0;
		}

		public static void luaL_getmetatable(lua_State L, CharPtr n)
		{
			L.native.CheckStack(1);
			L.native.GetMetaTable(n.ToString());
		}
	}
}
