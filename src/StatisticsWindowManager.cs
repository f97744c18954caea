/*
 * Opens one statistics window with a tab for each active entry in the inspector-set Tabs list, and
 * clears its reference when the window closes. Opening passes over Tabs three times. The first
 * pass instantiates each active tab's template, and the second initialises each tab with its
 * translated title and page key. The third adds the tabs to the window's tab container with the
 * first active one selected.
 */
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon;
using UnityEngine;
using log4net;
using System;
using TalGameCommon.Utils;

public class StatisticsWindowManager : UKUnitySingletonManuallyCreated<StatisticsWindowManager> {
	private static readonly ILog log = LogManager.GetLogger (typeof(StatisticsWindowManager));
	UnityUIWindow statisticsWindow = null;
	
	[Serializable]
	public class Tab {
		public string TemplateName;
		public string TabTitle;
		public string TabKey;
		public string PageKey;
		public bool IsActive;
		[NonSerialized]
		[HideInInspector]
		public UnityUIClanStatistic Content;
	}
	
	public string LangStatistics;
	public string LangHelp;

	public List<Tab> Tabs;

	public bool IsStatisticsOpen {
		get { return statisticsWindow != null; }
	}

	public void OpenStatistics() {
		// While a window exists, a second open call keeps the current window.
		if (this.IsStatisticsOpen) {
			return;
		}
		
		this.statisticsWindow = UnityUIWindowManager.Instance.CreateWindow(null, "Statistics", Tr._(LangHelp), "WindowDefault", null, "statistics", 0, 16, 16);
		
		var tabContainer = this.statisticsWindow.Tabs;

		foreach (var tab in Tabs) {
			if (tab.IsActive) {
				var templateObject = GameObject.Instantiate(UnityUITemplates.Instance.GetByName(tab.TemplateName));
				tab.Content = templateObject.GetComponent<UnityUIClanStatistic>();
			}
		}

		// The window's properties come from the content of the first listed tab.
		UnityUIProperties tabProperties = Tabs[0].Content.GetComponent<UnityUIProperties>();

		foreach (var tab in Tabs) {
			if (tab.IsActive) {
				tab.Content.Init(Tr._(tab.TabTitle), tab.PageKey);
			}
		}

		int tabCounter = 0;
		foreach (var tab in Tabs) {
			if (tab.IsActive) {
				// tabCounter counts only active tabs, so the first active tab is selected even
				// when earlier entries are inactive.
				tabContainer.AddTab(tab.TabKey, Tr._(tab.TabTitle), tab.Content.gameObject, tabCounter == 0);
				tabCounter++;
			}
		}
		
		this.statisticsWindow.EvClose += Window_EvClose;
		this.statisticsWindow.SetTitle(Tr._(LangStatistics));
		this.statisticsWindow.SetProperties(tabProperties);
	}
	
	void Window_EvClose(UnityUIWindow window) {
		// Cleared when the window closes on its own, so the next OpenStatistics builds a fresh
		// window.
		this.statisticsWindow = null;
	}
	
	public void CloseStatistics() {
		if (this.IsStatisticsOpen == false) {
			return;
		}
		
		// HACK: To fix cundefined behaviour if statistic was to close by itself (e.g. by hot spot). statisticsWindow shouldn't bee null at that point?!
		try {
			this.statisticsWindow.EvClose -= Window_EvClose;
			this.statisticsWindow.Close();
		} catch {
		} finally {
			this.statisticsWindow = null;
		}
	}
}
