/*
 * Exposes the character data held by a GameObject's UnityUIDataCharacter component to Lua, one
 * getter per value, with the component looked up on each call.
 */
using UnityEngine;

namespace LuaGui
{
	public class LuaLocalPlayer : MonoBehaviour
	{
		public static string GetName(GameObject obj)
		{
			return obj.GetComponent<UnityUIDataCharacter>().Name;
		}

		public static float GetHealth(GameObject obj)
		{
			return obj.GetComponent<UnityUIDataCharacter>().Health;
		}

		public static float GetHealthMax(GameObject obj)
		{
			return obj.GetComponent<UnityUIDataCharacter>().HealthMax;
		}

		public static float GetHealthRegeneration(GameObject obj)
		{
			return obj.GetComponent<UnityUIDataCharacter>().HealthReg;
		}

		public static float GetEnergy(GameObject obj)
		{
			return obj.GetComponent<UnityUIDataCharacter>().Energy;
		}

		public static float GetEnergyMax(GameObject obj)
		{
			return obj.GetComponent<UnityUIDataCharacter>().EnergyMax;
		}

		public static float GetEnergyRegeneration(GameObject obj)
		{
			return obj.GetComponent<UnityUIDataCharacter>().EnergyReg;
		}

		public static float GetDetermination(GameObject obj)
		{
			return obj.GetComponent<UnityUIDataCharacter>().Det;
		}

		public static float GetDeterminationMin(GameObject obj)
		{
			return obj.GetComponent<UnityUIDataCharacter>().DetMin;
		}

		public static float GetDeterminationMax(GameObject obj)
		{
			return obj.GetComponent<UnityUIDataCharacter>().DetMax;
		}

		public static float GetDeterminationRegeneration(GameObject obj)
		{
			return obj.GetComponent<UnityUIDataCharacter>().DetReg;
		}

		/// <summary>
		/// Reads the component's stored Position, not the projected screen position that GetScreenX
		/// computes.
		/// </summary>
		public static float GetX(GameObject obj)
		{
			return obj.GetComponent<UnityUIDataCharacter>().Position.x;
		}

		public static float GetY(GameObject obj)
		{
			return obj.GetComponent<UnityUIDataCharacter>().Position.y;
		}

		/// <summary>
		/// Projects the in-game character transform through the main camera into screen pixels.
		/// </summary>
		public static float GetScreenX(GameObject obj)
		{
			return Camera.main.WorldToScreenPoint(obj.GetComponent<UnityUIDataCharacter>().InGameCharacterTransform.transform.position).x;
		}

		/// <summary>
		/// Unity screen y starts at the bottom, so subtracting it from Screen.height counts from
		/// the top. With a height of 1080 and a screen y of 1000, this returns 80.
		/// </summary>
		public static float GetScreenY(GameObject obj)
		{
			return Screen.height - Camera.main.WorldToScreenPoint(obj.GetComponent<UnityUIDataCharacter>().InGameCharacterTransform.transform.position).y;
		}
	}
}
