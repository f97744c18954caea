/*
 * Table of customization tiles. Each row shows an entry's name, image, tint and selection mark,
 * plus a buy, mail-signup or processing overlay. Clicking a plain tile saves that entry as its
 * group's selection. On success it asks the parent customizer to refresh its lists and broadcasts
 * an avatar refresh; a failed save opens an error popup instead.
 */
using System;
using System.Collections.Generic;
using Promises;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using static Promises.UnityEnumeratorPromiseExtensions;
using static Promises.PromisesExtensions;
using TalGameCommon;
using TalGameCommon.Utils;

public class UnityUICustomizeCharacterSelectionList : UnityUITable<UnityUICustomizeCharacterSelectionList.Entry> {

	[Serializable]
	public struct Entry {
		public string Id;
		public string Group;
		public string Name;
		public string Image;
		public bool Selected;
		public Color Color;
		public bool IsNone;
		public bool IsBuy;
		public bool IsMailSignup;
		public bool IsMailSignupProcessing;
	}

	/// <summary>
	/// Holds the last list the parent customizer assigned, kept alongside the table's own list.
	/// </summary>
	public List<UnityUICustomizeCharacterSelectionList.Entry> _debugList;

	UnityUICustomizeCharacter customizeCharacter;

	private void Start() {
		OnRestart();
	}

	private void OnRestart() {
		// If no parent customizer is found here, clicks on tiles do nothing.
		customizeCharacter = GetComponentInParent<UnityUICustomizeCharacter>();
	}

	protected override void SetContent(int idx, Entry entry, GameObject contentEntry) {
		var item = contentEntry.GetComponent<UnityUICustomizeCharacterSelectionListItem>();

		item.gameObject.name = entry.Id;

		UnityUIHelper.SetText(item.EntityText, entry.Name.@_());
		// An empty image clears the sprite, since buy and mail tiles are created with no image.
		if (string.IsNullOrEmpty(entry.Image)) {
			item.EntityImage.sprite = null;
		} else {
			UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.SetImageByUrlOrName(entry.Image, item.EntityImage, null);
		}
		item.EntityImage.color = entry.Color;
		// Rows are reused, so the previous click handler is removed before the new one captures
		// this entry.
		item.EntityButton.onClick.RemoveAllListeners();
		item.EntityButton.onClick.AddListener(() => {
			if (customizeCharacter) {
				UKUnitySingletonManuallyCreated<DataServiceCustomizations>.Instance.SaveSelection(entry.Id, entry.Group)
					.Fail(delegate {
						UKUnitySingletonManuallyCreated<UnityUIPopup>.Instance.OpenPopup("ERROR.FAIL_TO_SAVE".@_());
					})
					.Done(delegate {
						customizeCharacter.RefreshSelection();
						UKMessenger.Broadcast("avatar.refresh");
					});
			}
		});
		item.EntitySelection.SetActive(entry.Selected);
		if (item.BuyOverlay != null) {
			item.BuyOverlay.SetActive(entry.IsBuy);
		}
		if (item.MailOverlay != null) {
			item.MailOverlay.SetActive(entry.IsMailSignup);
		}
		if (item.MailOverlayProcessing != null) {
			item.MailOverlayProcessing.SetActive(entry.IsMailSignupProcessing);
		}
		// Overlay tiles cannot be clicked, so only plain entries can become a selection.
		item.EntityButton.interactable = !entry.IsBuy && !entry.IsMailSignup && !entry.IsMailSignupProcessing;
	}

	protected override bool IsContentEntryEqual(Entry a, Entry b) {
		return a.Equals(b);
	}
}
