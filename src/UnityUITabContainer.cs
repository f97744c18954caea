/*
 * Holds a tab bar and a content area and maps tab ids to UnityUITab instances. AddTab parents the
 * content, stretches it over TabContainer, and instantiates a tab from TabTemplate. The tab enters
 * tabs only when its own Start runs. RemoveTab and GetTabByID index the dictionary directly, so
 * they throw KeyNotFoundException for ids not yet registered.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;

public class UnityUITabContainer : MonoBehaviour
{
	// empty GO->Transform
	public Transform TabBar;
	// empty GO->Transform
	public Transform TabContainer;
	// Prefab in TabTemplates
	public GameObject TabTemplate;

	public ToggleGroup Group;
	public Dictionary<string, UnityUITab> tabs = new Dictionary<string, UnityUITab>();

	public bool ShowTabBarWithOneOrLessTabs = false;

	private void Start()
	{
		ShowHideTabBarIfNecessary();
	}
	public bool HasTabs
	{
		// Example: with one child under TabBar and the flag off, this is false and the bar is
		// hidden.
		get { return this.ShowTabBarWithOneOrLessTabs || this.TabBar.childCount >= 2; }
	}

	private void ShowHideTabBarIfNecessary()
	{
		if (this.TabBar != null)
		{
			this.TabBar.gameObject.SetActive(this.HasTabs);
		}
	}

	public UnityUITab AddTab(string id, string name, GameObject content, bool isActive = false)
	{
		content.transform.SetParent(TabContainer);
		RectTransform rect = content.GetComponent<RectTransform>();
		// Notifies this GameObject and its ancestors of the new content before it is stretched.
		gameObject.SendMessageUpwards("OnAddContent", content);

		if (rect != null)
		{
			// Anchors spanning 0 to 1 with zero sizeDelta make the content fill its parent
			// exactly.
			rect.position = Vector3.zero;
			rect.anchoredPosition = Vector2.zero;
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.sizeDelta = Vector2.zero;
			rect.localScale = Vector3.one;
		}

		UnityUITab tab = Instantiate(TabTemplate).GetComponent<UnityUITab>();
		tab.transform.SetParent(TabBar);
		tab.transform.position = Vector3.zero;
		tab.transform.localScale = Vector3.one;
		// A null id becomes the current tab count plus an underscore and a random suffix.
		tab.Id = id ?? (tabs.Count + "_" + UKRandomHelper.String(8));
		tab.SetContainer(content);
		tab.SetText(name);
		tab.SetChecked(isActive);
		tab.SetGroup(Group);
		ShowHideTabBarIfNecessary();
		return tab;
	}

	public void RemoveTab(string id)
	{
		Destroy(tabs[id].Container);
		Destroy(tabs[id].gameObject);
		tabs.Remove(id);
		ShowHideTabBarIfNecessary();
	}

	public UnityUITab GetTabByID(string id)
	{
		return tabs[id];
	}
}
