using UnityEngine;

/// <summary>
/// An enemy's stats on its object, as the Lua GUI reads them (LuaEnemy.GetEnemyHealth).
/// </summary>
public class EnemyStats : MonoBehaviour
{
	public float health;
}
