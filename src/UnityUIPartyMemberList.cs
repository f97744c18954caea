/*
 * Table of party members in which each row stores and shows the member name, with the kick button
 * disabled on the local player's own row. Entries compare by struct Equals, so two entries match
 * only when both name and self flag match.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

using TalGameCommon.Utils;

public class UnityUIPartyMemberList : UnityUITable<UnityUIPartyMemberList.Entry>
{
	protected override void SetContent(int idx, UnityUIPartyMemberList.Entry entry, GameObject contentEntry)
	{
		UnityUIPartyMemberListItem item = contentEntry.GetComponent<UnityUIPartyMemberListItem>();
		
		// The name is stored on the item so that its Kick method knows which member to name and
		// kick.
		item.Name = entry.Name;
		
		item.PartyMemberName.text = item.Name;
		
		item.ButtonKick.interactable = !entry.IsSelf;
	}
	
	protected override bool IsContentEntryEqual(UnityUIPartyMemberList.Entry a, UnityUIPartyMemberList.Entry b)
	{
		return a.Equals(b);
	}
	
	public struct Entry
	{
		public string Name;
		
		public bool IsSelf;
	}
}
