/// <summary>
/// - Maintains a relation between item container id and open window.
/// - Opens container windows when the server announces an item container.
/// </summary>
using System;
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon.Data.Item;
using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Utils;

public class UnityUIItemContainerWindowManager : UKUnitySingletonManuallyCreated<UnityUIItemContainerWindowManager> {

	/// <summary>
	/// Maps a container id to the window OpenAsWindow created for it; entries are written in
	/// LinkItemContainerToWindowContent and removed by that window's close handlers, while tabs
	/// added by OpenAsTab get no entry of their own.
	/// </summary>
	Dictionary<int, UnityUIWindow> containerIdWindowMap = new Dictionary<int, UnityUIWindow>();

	public string LangHelpDefault;
	
	void Start() {
		UKMessenger.AddListener<int,ItemContainerSnapshot> ("net.OpenItemContainer", this.gameObject, NotifyOpenContainer);
	}

	// Links (kind of double) between container and window.
	public void LinkItemContainerToWindowContent(int itemContainerId, UnityUIWindow window, GameObject content) {
		// Every listener on content or its descendants is subscribed to the container, and each
		// gets its own EvClose handler that unsubscribes exactly that listener; the map removal
		// repeats per handler, which is harmless since Dictionary.Remove on a missing key just
		// returns false.
		foreach (IUIModelItemContainerListener listener in EnumItemContainerInterfaceDeep(content)) {
			UKUnitySingletonManuallyCreated<ItemContainerManager>.Instance.OpenContainer(itemContainerId, listener);
			window.EvClose += (UnityUIWindow w) => {
				containerIdWindowMap.Remove(itemContainerId);
				// The manager singleton is re-checked at close time because it may be null by the
				// time the window closes.
				if (UKUnitySingletonManuallyCreated<ItemContainerManager>.Instance != null) {
					UKUnitySingletonManuallyCreated<ItemContainerManager>.Instance.CloseContainer(itemContainerId, listener);
				}
			};
		}
		// Written after the loop, so a later link for the same id replaces the earlier window.
		containerIdWindowMap[itemContainerId] = window;
	}
	
	public UnityUIWindow OpenAsWindow(int containerId, string template, string title, string subtitle, string help, string tabTitle) {
		GameObject content = UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.InstantiateByNames(template);

		UnityUIProperties contentProperties = content.GetComponent<UnityUIProperties> ();

		UnityUIWindow window = UKUnitySingletonManuallyCreated<UnityUIWindowManager>.Instance.CreateWindow(
			contentProperties, title, subtitle, help, null, content, "container_" + containerId,
			containerId, 16, 16);

		UnityUITabContainer tc = window.Tabs;
		// Unity's bool conversion is false for both a missing and a destroyed tab container, so
		// the tab is only added when one exists; the content is linked either way.
		if ((bool)tc) {
			tc.AddTab(null, tabTitle.@_(), content, true);
		}

		// Linking comes last, so listeners subscribe only once the content already sits in the
		// window.
		LinkItemContainerToWindowContent(containerId, window, content);
		return window;
	}

	public UnityUIWindow OpenAsTab(UnityUIWindow window, int containerId, string template, string title) {
		GameObject content = UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.InstantiateByNames(template);
		UnityUITabContainer tc = window.Tabs;
		if ((bool)tc) {
			// Unlike OpenAsWindow, this passes false as the last AddTab argument and does not
			// record the window in the map.
			tc.AddTab(null, title.@_(), content, false);
		}
		
		// The tab's listeners subscribe to the same container id; their close handlers only
		// unsubscribe and leave the map alone.
		foreach (IUIModelItemContainerListener listener in EnumItemContainerInterfaceDeep(content)) {
			UKUnitySingletonManuallyCreated<ItemContainerManager>.Instance.OpenContainer(containerId, listener);
			window.EvClose += (UnityUIWindow w) => {
				if (UKUnitySingletonManuallyCreated<ItemContainerManager>.Instance != null) {
					UKUnitySingletonManuallyCreated<ItemContainerManager>.Instance.CloseContainer(containerId, listener);
				}
			};
		}
		return window;
	}

	private string GetContainerWindowTemplate(ItemContainerSnapshot containerSnapshot) {
		// A non-empty TemplateOverride wins over the type mapping; any unlisted type falls back to
		// "ItemContainer".
		if (!string.IsNullOrEmpty (containerSnapshot.TemplateOverride)) { return containerSnapshot.TemplateOverride; }
		switch (containerSnapshot.Type) {
			case ItemContainerType.Equipment: return "Equipment";
			case ItemContainerType.SkillLoadout: return "SkillLoadout";
			case ItemContainerType.Construction: return "Construction";
			case ItemContainerType.Siege: return "Siege";
			default: return "ItemContainer";
		}
	}
	
	private string GetContainerWindowHelp(ItemContainerSnapshot containerSnapshot) {
		// A null or empty snapshot help falls back to the LangHelpDefault set on this component.
		if (!string.IsNullOrEmpty (containerSnapshot.Help)) { return containerSnapshot.Help; }
		return LangHelpDefault;
	}
	
	private string GetContainerWindowTitle(ItemContainerSnapshot containerSnapshot) {
		return containerSnapshot.Title;
	}

	private string GetContainerWindowSubtitle(ItemContainerSnapshot containerSnapshot) {
        // A null subtitle becomes an empty string; an empty one is returned as is.
        if (containerSnapshot.Subtitle == null){
            return "";
        } else {
            return containerSnapshot.Subtitle;
        }
	}
	
	private string GetContainerWindowTemplateName(ItemContainerSnapshot containerSnapshot) {
		// This name ends up as the first tab title in OpenAsWindow; without an override the
		// snapshot title is used.
		if (!string.IsNullOrEmpty (containerSnapshot.TemplateOverrideName)) { return containerSnapshot.TemplateOverrideName; }
		return containerSnapshot.Title;
	}

	public bool hasContainerIdWindowMap(int containerId) {
		// does / doesn't have the container window
		if (!containerIdWindowMap.ContainsKey (containerId) || containerIdWindowMap [containerId] == null) {
			return true;
		}
		return false;
	}
	
	private TalGameCommon.Data.Body GetLocalBody() {
		// Null when either the LocalControlled singleton or its body is missing.
		if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null
		    || UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null) {
			return null;
		}

		return UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
	}

	// Spark moment.
	// Open container windows for item containes that addresses the
	// player himself.
	public void NotifyOpenContainer(int containerId, ItemContainerSnapshot containerSnapshot) {
		TalGameCommon.Data.Body body = GetLocalBody();
		// Do not open up explicit windows for the body container!
		if (body != null && (containerId == body.InventoryContainerId || containerId == body.EquipmentContainerId)) {
			return;
		}
		// Also returns while InputMode reports windows as suppressed, so the inventory below is
		// not opened either.
		if (UKUnitySingletonManuallyCreated<InputMode>.Instance != null && UKUnitySingletonManuallyCreated<InputMode>.Instance.ConditionIsWindowSuppressed()) {
			return;
		}
        // Same test as hasContainerIdWindowMap: only a missing or destroyed window is replaced, so
        // a repeated announcement for an open container creates no second window.
        if (!containerIdWindowMap.ContainsKey(containerId) || containerIdWindowMap[containerId] == null) {
        	UnityUIWindow window = OpenAsWindow(containerId, GetContainerWindowTemplate(containerSnapshot),
				GetContainerWindowTitle(containerSnapshot).@_(),
				GetContainerWindowSubtitle(containerSnapshot).@_(),
				GetContainerWindowHelp(containerSnapshot).@_(),
				GetContainerWindowTemplateName(containerSnapshot));
			// Window with inventory like appearance
			AddAdditionalTabs(window, containerId, containerSnapshot);
		}
		// Even when the window already existed, the player's inventory is opened beside a foreign
		// container unless the snapshot sets DoesNotOpenInventory or the inventory is already
		// open.
		if (body != null && (containerId != body.InventoryContainerId) && !containerSnapshot.DoesNotOpenInventory && !UKUnitySingletonManuallyCreated<UnityUILocalPlayersWindows>.Instance.IsInventoryOpen) {
			UKUnitySingletonManuallyCreated<UnityUILocalPlayersWindows>.Instance.OpenInventory();
		}
	}

	private void AddAdditionalTabs(UnityUIWindow window, int containerId, ItemContainerSnapshot containerSnapshot) {
		if (containerSnapshot.AdditionalTabs != null) {
			foreach (ItemContainer.AdditionalTab tab in containerSnapshot.AdditionalTabs) {
				OpenAsTab(window, containerId, tab.Template, tab.Name);
			}
		}
		// When BuildInfo.IsDevOrElse() returns true, an extra "Dev" tab with the "DevContainer"
		// template follows the snapshot's own tabs.
		if (TalGame.Common.BuildInfo.IsDevOrElse()) {
			OpenAsTab(window, containerId, "DevContainer", "Dev");
		}
	}
	
	private IUIModelItemContainerListener FindItemContainerInterface(GameObject gameObject) {
		// Only the first component implementing the listener interface is returned, so a
		// GameObject carrying two listeners contributes one.
		foreach (var component in gameObject.GetComponents<Component>()) {
			IUIModelItemContainerListener listener = component as IUIModelItemContainerListener;
			if (listener != null) {
				return listener;
			}
		}
		return null;
	}

	/// <summary>
	/// Lazy: the hierarchy is walked while the caller iterates, the given GameObject first, then
	/// each object EnumChildsDeep yields.
	/// </summary>
	private IEnumerable<IUIModelItemContainerListener> EnumItemContainerInterfaceDeep(GameObject gameObject) {
		var ownComp = FindItemContainerInterface(gameObject);
		if (ownComp != null) { yield return ownComp; }
		foreach (var child in gameObject.EnumChildsDeep()) {
			var childComp = FindItemContainerInterface(child);
			if (childComp != null) { yield return childComp; }
		}
	}

	public void CloseWindowByEntityId(int entityId) {
		// Goes through the ItemContainerManager's entity lookup, then closes the mapped window
		// only if the entry holds a non-null one; an unmapped id does nothing.
		int containerId = UKUnitySingletonManuallyCreated<ItemContainerManager>.Instance.FindItemContainerIdByEntityId(entityId);
		UnityUIWindow window = null;
		if (containerIdWindowMap.TryGetValue(containerId, out window)) {
			if (window != null) {
				window.Close();
			}
		}
	}

	public bool IsThereAWindowForEntityId(int entityId) {
		int containerId = UKUnitySingletonManuallyCreated<ItemContainerManager>.Instance.FindItemContainerIdByEntityId(entityId);
		// Checks only for the key, so an entry whose window is null or destroyed still counts as a
		// window.
		return containerIdWindowMap.ContainsKey(containerId);
	}
}
