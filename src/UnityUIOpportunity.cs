/*
 * Builds three lists of opportunity entries (tracked, other, completed) by cloning a template for
 * each entry into the matching container. Each entry's button is wired to ask the game write
 * interface to track or untrack that entry's id. Start caches the write interface from the
 * singleton and fills the lists once from the manager's current data. EntriesUpdate can be called
 * again to rebuild all three lists. Entries are named "entry_<id>" so they can be found again by
 * id, but that lookup searches only the tracked container.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

using TalGameCommon.Utils;
using Promises;
using UnityEngine.Serialization;

public class UnityUIOpportunity : MonoBehaviour
{
	public Transform EntryContainerTracked;
	public Transform EntryContainerOther;
	public Transform EntryContainerCompleted;
	
	public GameObject EntryTrackedTemplate;
	public GameObject EntryOtherTemplate;
	public GameObject EntryCompletedTemplate;
	
	private UnityUIGameInterfaceWrite GameInterfaceWrite;
	
	void Start()
	{
		// This must be set before any entry button is clicked, because the listeners added in
		// AddEntry read this field when they are invoked.
		GameInterfaceWrite = UnityUIGameInterface.Instance.GameWriteInterface;
		
		if (OpportunitiesManager.Instance != null)
		{
			EntriesUpdate(OpportunitiesManager.Instance.GetData());
		}
	}
	
	public void EntryCompleted(UnityUIDataOpportunities.Entry opportunity)
	{
		SetStatusByID(opportunity.Id, true);
	}
	
	public void EntriesUpdate(UnityUIDataOpportunities opportunities)
	{
		// Each container is emptied before it is refilled, so a repeated call replaces the entries
		// rather than appending to them; a null list leaves its container empty.
		ClearEntries(EntryContainerTracked);
		if (opportunities.Tracked != null)
		{
			foreach (UnityUIDataOpportunities.Entry it in opportunities.Tracked)
			{
				// Tracked entries pass track=true, so their button untracks; Other and Completed
				// entries pass track=false, so their button tracks.
				AddEntry(it.Id, false, true, Tr._(it.Text), EntryContainerTracked, EntryTrackedTemplate);
			}
		}
		ClearEntries(EntryContainerOther);
		if (opportunities.Other != null)
		{
			foreach (UnityUIDataOpportunities.Entry it in opportunities.Other)
			{
				AddEntry(it.Id, false, false, Tr._(it.Text), EntryContainerOther, EntryOtherTemplate);
			}
		}
		ClearEntries(EntryContainerCompleted);
		if (opportunities.Completed != null)
		{
			foreach (UnityUIDataOpportunities.Entry it in opportunities.Completed)
			{
				AddEntry(it.Id, true, false, Tr._(it.Text), EntryContainerCompleted, EntryCompletedTemplate);
			}
		}
		
	}
	
	public void AddEntry(string id, bool status, bool track, string description, Transform EntryContainer, GameObject EntryTemplate)
	{
		// The clone is created without a parent; it is parented to the container and its transform
		// is reset next.
		GameObject entryObject = Instantiate(EntryTemplate) as GameObject;
		entryObject.transform.SetParent(EntryContainer);
		// For example, id "abc" gives the name "entry_abc", which is the name GetEntryByID looks
		// for.
		entryObject.name = string.Format("entry_{0}", id);
		UnityUIHelper.ResetTransform(entryObject.transform);
		
		UnityUIOpportunityEntryHUD entryComponent = entryObject.GetComponent<UnityUIOpportunityEntryHUD>();
		if (entryComponent != null)
		{
			SetEntry(entryComponent, status, description);
		}
		
		Button eventButton = entryObject.GetComponentInChildren<Button>();
		if (eventButton != null)
		{
			if (track)
			{
				// Each lambda captures its own id, so every button acts only on its own entry.
				eventButton.onClick.AddListener(() => GameInterfaceWrite.OpportunityUnTrack(id));
			}
			else
			{
				eventButton.onClick.AddListener(() => GameInterfaceWrite.OpportunityTrack(id));
			}
		}
	}
	
	public void SetEntry(UnityUIOpportunityEntryHUD entry, bool status, string description)
	{
		SetStatus(entry, status);
		UnityUIHelper.SetText(entry.Description, Tr._(description));
	}
	
	public void SetStatus(UnityUIOpportunityEntryHUD entry, bool status)
	{
	}
	
	public void SetStatusByID(string id, bool status)
	{
		UnityUIOpportunityEntryHUD entry = GetEntryByID(id);
		if (entry != null)
		{
			SetStatus(entry, status);
		}
	}
	
	public UnityUIOpportunityEntryHUD GetEntryByID(string id)
	{
		// Only the tracked container is searched, so an id that exists only under Other or
		// Completed yields null, and SetStatusByID then does nothing.
		Transform t1 = EntryContainerTracked.Find(string.Format("entry_{0}", id));
		if (t1 != null)
		{
			return t1.GetComponent<UnityUIOpportunityEntryHUD>();
		}
		
		return null;
	}
	
	public void ClearEntries(Transform EntryContainer)
	{
		// Destroys every child of the container, walking from the last index down to zero.
		for (int i = EntryContainer.childCount - 1; i >= 0; i--)
		{
			Destroy(EntryContainer.GetChild(i).gameObject);
		}
	}
	
	public void OpportunityTrack(string id)
	{
		GameInterfaceWrite.OpportunityTrack(id);
	}
	
	public void OpportunityUnTrack(string id)
	{
		GameInterfaceWrite.OpportunityUnTrack(id);
	}
	
	public void ToggleContainer()
	{
		// Flips only the tracked container's visibility; the other two containers are left as they
		// are.
		EntryContainerTracked.gameObject.SetActive(!EntryContainerTracked.gameObject.activeSelf);
	}
}

public class UnityUIOpportunityEntryHUD : MonoBehaviour
{
	public Image Status;
	public TextMeshProUGUI Description;
}
