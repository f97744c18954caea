/*
 * Gives Lua the health value from an object's EnemyStats component.
 */
using UnityEngine;

namespace LuaGui
{
	public class LuaEnemy : MonoBehaviour
	{
		public static float GetEnemyHealth(GameObject obj)
		{
			return obj.GetComponent<EnemyStats> ().health;
		}
	}
}
