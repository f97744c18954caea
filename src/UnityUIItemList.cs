using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalGameCommon.Data.Item;
using log4net;
using UnityEngine;

/// <summary>
/// Can be used as part of a window that displays a collection of item objects
/// addressed by the item container mechanism. Implements a simple list.
/// </summary>
public class UnityUIItemList : UnityUIItemContainer
{
	public GameObject ItemTemplate;
	public GameObject PanelContent;
    public GameObject ActiveIfListIsEmpty;
	
	List<GameObject> itemControls;
	
	UnityUIWindow window;
	
	void Awake() {
		itemControls = new List<GameObject>();
	}
	
	void Start() {
		window = GetComponentInParent<UnityUIWindow>();
		Refresh();
	}
	
	/// <summary>
	/// Returns every control to the recycler first, so Refresh recreates all of them.
	/// </summary>
	public void Rebuild() {
		while (itemControls.Count > 0) {
			var item = itemControls[0];
			itemControls.RemoveAt(0);
			UKObjectRecycler.DepositObject(item.gameObject);
		}
		Refresh();
	}

	// Refresh without recreating everything
	// Creates controls for items in the container and possibly object recycling
	// Updates controls of existing items, which can have changed state now
	public override void Refresh() {
		
		List<Item> allEntries = Items.ToList();
		
		List<UnityUIItem> currentControls = itemControls.Select(it => it.GetComponent<UnityUIItem>()).ToList();
		
		List<GameObject> updatedControls = new List<GameObject>();
		
		for (int i = 0; i < allEntries.Count; i++) {
			var listItem = allEntries[i];
			
			// Find a item that is like the one in the panel item list
			bool foundItemControl = false;
			for (int j = 0; j < currentControls.Count; j++) {
				if (currentControls[j] != null && currentControls[j].ItemId == listItem.Id) {
					updatedControls.Add(currentControls[j].gameObject);
					// Removing a matched control stops a second item with the same Id from
					// claiming it.
					currentControls.RemoveAt(j);
					foundItemControl = true;
					break;
				}
			}

			// no such item found? create it.
			if (!foundItemControl) {
				updatedControls.Add(CreateItemControl());
			}
		}

		// Destroy the unused controls
		for (int j = 0; j < currentControls.Count; j++) {
			if (currentControls[j] != null) {
				UKObjectRecycler.DepositObject(currentControls[j].gameObject);
			}
		}
		currentControls.Clear();
		
		// Replace the controls for the next refresh
		itemControls.Clear();
		itemControls.AddRange(updatedControls);
		
		// Update the controls now, they are synchronized with the item list
		for (int i = 0; i < allEntries.Count; i++) {
			var listItem = allEntries[i];
			var uiItem = itemControls[i].GetComponent<UnityUIItem>();
			if (uiItem == null) {
				// The index still advances, so positions stay aligned with allEntries.
				log.ErrorFormat("item template {0} without UIItem", ItemTemplate);
				continue;
			}
			
			uiItem.ContainingItemList = this;
			
			uiItem.Item = listItem;
		}
		
		// let the children know that this has refreshed, e.g. UnityUIItemSummary
		gameObject.BroadcastMessage("OnRefreshItemList", SendMessageOptions.DontRequireReceiver);

        if(ActiveIfListIsEmpty != null)
        {
            ActiveIfListIsEmpty.SetActive(allEntries.Count == 0);
        }
    }
	
	GameObject CreateItemControl() {
		// Recycled objects may keep old state; scale is reset because reparenting can leave it
		// changed.
		GameObject g = UKObjectRecycler.Instance.GetObject(ItemTemplate);
		g.transform.SetParent(PanelContent.transform);
		g.transform.localScale = Vector3.one;
		return g;
	}
	
	void CreateAndAddItemControl() {
		itemControls.Add(CreateItemControl());
	}

	public void CloseContainerWhenEmpty() {
		StartCoroutine(CoCloseContainerWhenEmpty());
	}

	/// <summary>
	/// Polls every 0.25 s; an already empty list closes at once, and the player's inventory closes
	/// as well.
	/// </summary>
	IEnumerator CoCloseContainerWhenEmpty() {
		while (this.Items.Count() > 0) {
			yield return new WaitForSeconds(0.25f);
		}
		CloseContainer ();
		if (UKUnitySingletonManuallyCreated<UnityUILocalPlayersWindows>.Instance != null) {
			UKUnitySingletonManuallyCreated<UnityUILocalPlayersWindows>.Instance.CloseInventory();
		}
	}

	public override void CloseContainer() {
		if (window != null) {
			window.Close();
		}
	}

	private static readonly ILog log = LogManager.GetLogger(typeof(UnityUIItemList));
}
