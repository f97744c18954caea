/*
 * Tracks stats windows per body id, mapping each id to the stats content inside its window, and
 * toggles the local character's window on the "cmd.stats" message. Opening replaces any window for
 * the same id, builds content from the "Stats" template and links the body's equipment container
 * when one is known. It also registers a close handler that removes the map entry. Closing in code
 * first unsubscribes that handler, then closes the window and removes the entry itself.
 */
using System.Collections.Generic;
using PrilaRia;
using UnityEngine;
using TalGameCommon.Utils;

public class StatsWindowManager : UKUnitySingletonManuallyCreated<StatsWindowManager> {
	Dictionary<int, UnityUIStats> bodyIdCharacterMap = new Dictionary<int, UnityUIStats>();

	public string LangStatus;
	public string LangHelp;

	int LocalCharacterBodyId {
		get
		{
			if (LocalControlled.Instance != null)
			{
				var body = LocalControlled.Instance.GetBody();
				if (body != null)
				{
					return body.Id;
				}
			}

			// 0 means no local body; IsLocalCharacterOpen then looks up id 0 in the map.
			return 0;
		}
	}

	public bool IsLocalCharacterOpen {
		get { 
			return this.bodyIdCharacterMap.ContainsKey(LocalCharacterBodyId);
		}
	}
	
	void Start() {
		UKMessenger.AddListener("cmd.stats", gameObject, new UKCallback(() => {
			ToggleLocalCharacter();
		}));
	}
	
	public void OpenLocalCharacter() {
		if (this.IsLocalCharacterOpen) {
			return;
		}
		
		ToggleLocalCharacter();
	}
	
	public void CloseLocalCharacter() {
		if (this.IsLocalCharacterOpen == false) {
			return;
		}
		
		ToggleLocalCharacter();
	}
	
	public void ToggleLocalCharacter() {
		if (this.IsLocalCharacterOpen) {
			this.CloseCharacterStats(this.LocalCharacterBodyId);
		} else {
			this.OpenCharacterStats(this.LocalCharacterBodyId);
		}
	}

	public void CloseLocalCharacterStats(UnityUIWindow window) {
		try {
			// Any error, such as having no entry for the local id, is swallowed and leaves the map
			// unchanged.
			var localInventoryWindow = this.bodyIdCharacterMap[this.LocalCharacterBodyId].transform.GetComponentInParent<UnityUIWindow>();
			// The entry is forgotten only when the given window is the one hosting the local
			// stats.
			if (localInventoryWindow == window) {
				localInventoryWindow.EvClose -= Window_EvClose;
				this.bodyIdCharacterMap.Remove(this.LocalCharacterBodyId);
			}
		} catch {}
	}

	void Window_EvClose(UnityUIWindow window) {
		// Inactive children are searched too, so the body id is found even when the content is
		// hidden.
		UnityUIStats statsWindow = window.GetComponentInChildren<UnityUIStats>(true);
		if(statsWindow == null) {
			return;
		}
		
		this.bodyIdCharacterMap.Remove(statsWindow.BodyId);
	}

	public void CloseCharacterStats(int bodyId) {
		try {
			UnityUIWindow unityUIWindow = this.bodyIdCharacterMap[bodyId].GetComponentInParent<UnityUIWindow>();
			unityUIWindow.EvClose -= Window_EvClose;
			unityUIWindow.Close();
			this.bodyIdCharacterMap.Remove(bodyId);
		} catch {}
	}
	
	public void OpenCharacterStats(int bodyId) {
		this.CloseCharacterStats(bodyId);
		
		GameObject statsWindowContent = GameObject.Instantiate(UnityUITemplates.Instance.GetByName("Stats"));
		UnityUIStats stats = statsWindowContent.GetComponent<UnityUIStats>();
		UnityUIProperties statsWindowProperty = statsWindowContent.GetComponent<UnityUIProperties>();
		
		var bgo = BodyManager.Instance.FindByEntityId(bodyId);
		
		int equipmentContainerId = 0;
		// Falls back to 0 when the body is unknown or has no data, and a 0 skips the container
		// link below.
		if (bgo != null && bgo.MostRecentBodyData != null) {
			equipmentContainerId = bgo.MostRecentBodyData.EquipmentContainerId;
		}

		var statsWindow = UnityUIWindowManager.Instance.CreateWindow(statsWindowProperty, Tr._(LangStatus), null, Tr._(LangHelp), "WindowDefault", statsWindowContent, "stats_" + bodyId, 0, 16, 16);
		
		if (equipmentContainerId > 0) {
			UnityUIItemContainerWindowManager.Instance.LinkItemContainerToWindowContent(equipmentContainerId, statsWindow, statsWindowContent);
		}
		
		stats.BodyId = bodyId;
		this.bodyIdCharacterMap[bodyId] = stats;

		statsWindow.EvClose += Window_EvClose;
		statsWindow.SetTitle(Tr._(LangStatus));
		statsWindow.SetSubtitle(string.Format("{0}", bodyId));
	}
}
