/*
 * A table of opportunities in which each row shows the entry's translated text in the row's
 * UnityUIOpportunityEntryHUD description, and rows compare equal through the entry type's Equals.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

using TalGameCommon.Utils;

public class UnityUIOpportunityList : UnityUITable<UnityUIDataOpportunities.Entry>
{
	protected override void SetContent(int idx, UnityUIDataOpportunities.Entry entry, GameObject contentEntry)
	{
		UnityUIHelper.SetText(contentEntry.GetComponent<UnityUIOpportunityEntryHUD>().Description, Tr._(entry.Text));
	}
	
	protected override bool IsContentEntryEqual(UnityUIDataOpportunities.Entry a, UnityUIDataOpportunities.Entry b)
	{
		return a.Equals(b);
	}
}
