/*
 * Page-number bar for the clan recruiting list, in which each row shows a 1-based page number or
 * "..." and, when clicked, asks the parent UnityUIClanRecruiting to load that zero-based page.
 * Start must find that parent before any row is clicked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

using TalGameCommon.Utils;

public class UnityUIPageEntry : MonoBehaviour
{
	public TextMeshProUGUI PageNumber;
	
	public Button PageLink;
}

public class UnityUIPageList : UnityUITable<UnityUIPageList.Entry>
{
	UnityUIClanRecruiting ClanRecruiting;
	
	void Start()
	{
		ClanRecruiting = GetComponentInParent<UnityUIClanRecruiting>();
	}
	
	protected override void SetContent(int idx, UnityUIPageList.Entry entry, GameObject contentEntry)
	{
		UnityUIPageEntry pageEntry = contentEntry.GetComponent<UnityUIPageEntry>();
		
		// Page numbers are stored from 0, so PageNumber 2 is shown as "3".
		UnityUIHelper.SetText(pageEntry.PageNumber, entry.IsPage ? (entry.PageNumber + 1).ToString() : "...");
		// The row object may be reused, so its old listeners are cleared before the new one is
		// added.
		pageEntry.PageLink.onClick.RemoveAllListeners();
		pageEntry.PageLink.onClick.AddListener(() => ClanRecruiting.RefreshList(entry.PageNumber));
		// The link for the page being shown is disabled.
		pageEntry.PageLink.interactable = !entry.IsCurrent;
	}
	
	protected override bool IsContentEntryEqual(UnityUIPageList.Entry a, UnityUIPageList.Entry b)
	{
		return a.Equals(b);
	}
	
	public struct Entry
	{
		public int PageNumber;
		public bool IsPage;
		public bool IsCurrent;
	}
}
