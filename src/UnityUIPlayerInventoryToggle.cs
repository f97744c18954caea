/*
 * Button hooks that open or close the local player's inventory through the
 * UnityUILocalPlayersWindows singleton.
 */
using UnityEngine;
using UnityEngine.UI;

using TalGameCommon;
using Game = PrilaRia;

public class UnityUIPlayerInventoryToggle : MonoBehaviour
{
	public void OpenInventory()
	{
		UnityUILocalPlayersWindows.Instance.OpenInventory();
	}
	
	public void CloseInventory()
	{
		UnityUILocalPlayersWindows.Instance.CloseInventory();
	}
}
