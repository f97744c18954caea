using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalGameCommon.Data.Item;
using log4net;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TalGameCommon.Utils;

/// <summary>
/// Shows a list of buttons (e.g. UnityUIButton) with items names in the panel content
/// Every item must match the requirement that itemDef.ReadableId starts with "feature-"
/// and must have one or more context menu commands
/// </summary>
public class UnityUIItemListFeatureButtons : UnityUIItemContainer
{
	public String ReadableIdPrefix = "feature-";
	public GameObject ButtonTemplate;
	public GameObject PanelContent;

	UnityUIWindow window;
	
	void Awake() {
	}
	
	void Start() {
		window = GetComponentInParent<UnityUIWindow>();
		Refresh();
	}

	/// <summary>
	/// Destroy is deferred to frame end, so indexing while iterating works and old buttons remain
	/// until then.
	/// </summary>
	private void ClearAllButtons() {
		//Get all child gameobject attached to Scroll View object
		for (int i = 0; i < PanelContent.transform.childCount; i++) {
			//Destroy all child object
			GameObject.Destroy(PanelContent.transform.GetChild(i).gameObject);
		}
	}
	
	public void Rebuild() {
		Refresh();
	}

	public override void Refresh() {
		ClearAllButtons();
		foreach (var itemAndDef in EnumItemsWithDefinitions()) {
			Item item = itemAndDef.a;
			ItemDefinition itemDef = itemAndDef.b;

			// check if the readleable id prefix start with the given prefix and if there are commands
			if (itemDef.ReadableId != null && itemDef.ReadableId.StartsWith(ReadableIdPrefix)
				&& itemDef.ContextMenuCommands != null && itemDef.ContextMenuCommands.Count > 0) {

				// Create a button per command found
				foreach (var it in itemDef.ContextMenuCommands) {

					// Copied into a local so each button's closure keeps its own command.
					string boundCommand = it;

					// create button
					GameObject button = Instantiate(ButtonTemplate) as GameObject;
					button.transform.SetParent(PanelContent.transform);
					UnityUIHelper.ResetTransform(button.transform);

					// find the button component
					Button btnComponent = button.GetComponentInChildren<Button>();

					// set button command popup
					Action call = (() => { UnityUIItem.ExecuteItemCommandWithPopup(item, itemDef, this.ItemContainerId, boundCommand); });
					// Instantiate copies listeners stored on the template, so they are cleared
					// first.
					btnComponent.onClick.RemoveAllListeners();
					btnComponent.onClick.AddListener(() => { call(); });

					// set button text
					button.GetComponentInChildren<TextMeshProUGUI>().text = itemDef.Name.@_();
				}
			}
		}
		// let the children know that this has refreshed, e.g. UnityUIItemSummary
		gameObject.BroadcastMessage("OnRefreshItemList", SendMessageOptions.DontRequireReceiver);
	}
	
	public void CloseContainerWhenEmpty() {
		StartCoroutine(CoCloseContainerWhenEmpty());
	}
	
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

	private static readonly ILog log = LogManager.GetLogger(typeof(UnityUIItemListFeatureButtons));
}
