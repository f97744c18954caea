/*
 * Declares no members, so it adds no Lua-callable methods of its own.
 */
using UnityEngine;

namespace LuaGui
{
	public class LuaPanel : MonoBehaviour
	{
	}
}
