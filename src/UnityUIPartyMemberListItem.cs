/*
 * A row of the party member list. Kick opens a yes/no popup; on yes it sends a kick for the stored
 * Name and asks an ancestor's Request method to reload the list.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

using PrilaRia;
using TalGameCommon.Utils;

public class UnityUIPartyMemberListItem : MonoBehaviour
{
	public TextMeshProUGUI PartyMemberName;
	
	public Button ButtonKick;
	
	public string Name;
	
	public void Kick()
	{
		// Captured so the confirm callback can check whether the row was destroyed while the popup
		// was open, since a destroyed Unity object compares equal to null.
		GameObject self = gameObject;
		
		UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance.Open(
			"Party_kick", 
			string.Format("{0}?", Tr._("INGAME_UI.KICK")), 
			string.Format(Tr._("INGAME_UI.KICK_FROM_PARTY"), Name), 
			Tr._("INGAME_UI.YES"), 
			Tr._("INGAME_UI.NO"),
			() =>
			{
				if (self != null)
				{
					InGameState.Instance.SendPartyKick(Game.Instance, Name);
					self.SendMessageUpwards("Request", SendMessageOptions.DontRequireReceiver);
				}
			},
			null
		);
	}
}
