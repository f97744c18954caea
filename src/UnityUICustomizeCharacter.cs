/*
 * Holds one container per customization group and fills each container's selection list with
 * entries requested for that group. Extra buy, mail-signup or processing tiles are appended
 * depending on game ownership and mail state. The lists are refilled whenever the screen is shown
 * or a selection is saved, and they are rebuilt when the language changes.
 */
using System;
using System.Linq;
using UnityEngine;

public class UnityUICustomizeCharacter : MonoBehaviour {

	[Serializable]
	public struct CustomizeContainer {
		public string Group;
		public UnityUICustomizeCharacterSelectionList SelectionList;
		public GameObject Title;
		public bool IsBuyButtonHidden;
		public bool HasMailSignupButton;
	}

	public CustomizeContainer[] CustomizeContainers;

	string selectedGroup;

	private void Start() {
		// The language argument is unused, so every list is rebuilt on any language broadcast.
		UKMessenger.AddListener<string>("translation.language", gameObject,
		delegate (string lang) {
			foreach (var item in CustomizeContainers) {
				item.SelectionList.Rebuild();
			}
		});
	}

	void OnScreenShow() {
		RefreshSelection();
	}

	void OnScreenHide() {

	}

	public void RefreshSelection() {
		foreach (var tmp in CustomizeContainers) {
			// Copying the struct gives each asynchronous callback its own container value to work
			// with.
			var container = tmp;
			if (container.SelectionList != null && container.SelectionList.List != null) {
				UKUnitySingletonManuallyCreated<DataServiceCustomizations>.Instance.RequestEntries(container.Group)
					.Done(delegate (System.Collections.Generic.List<UnityUICustomizeCharacterSelectionList.Entry> l) {
						// This is counted before any extra tiles are added, so it reflects only
						// the group's real entries. The processing tile below is added only when
						// there are more than two of them, e.g. three entries qualify but two do
						// not.
						bool showTitle = l.Count() > 2;
						if (!container.IsBuyButtonHidden && !NewSession.Instance.OwnsGame) {
							l.Add(new UnityUICustomizeCharacterSelectionList.Entry {
								Color = Color.white,
								Group = container.Group,
								Id = "no-id-buy", //makes no sense but is there to identify this item when clicked upon
								Image = null,
								Name = null,
								Selected = false,
								IsBuy = true
							});
						}
						if (container.HasMailSignupButton) {
							if (!NewSession.Instance.HasMail) {
								l.Add(new UnityUICustomizeCharacterSelectionList.Entry {
									Color = Color.white,
									Group = container.Group,
									Id = "no-id-buy", //makes no sense but is there to identify this item when clicked upon
									Image = null,
									Name = null,
									Selected = false,
									IsMailSignup = true
								});
							} else {
								if (showTitle) {
									l.Add(new UnityUICustomizeCharacterSelectionList.Entry {
										Color = Color.white,
										Group = container.Group,
										Id = "no-id-buy", //makes no sense but is there to identify this item when clicked upon
										Image = null,
										Name = null,
										Selected = false,
										IsMailSignupProcessing = true
									});
								}
							}
						}

						container.SelectionList._debugList = l;
						container.SelectionList.List.set = l;

						// Hiding happens only here, so a later refresh that returns entries does
						// not make the title or list visible again.
						if (container.SelectionList.List.Count == 0) {
							container.Title.SetActive(false);
							container.SelectionList.gameObject.SetActive(false);
						}
					})
					.Fail(delegate {
						UKUnitySingletonManuallyCreated<UnityUIPopup>.Instance.OpenPopup("ERROR.FAIL_TO_LOAD".@_());
					});
			}
		}
	}
}
