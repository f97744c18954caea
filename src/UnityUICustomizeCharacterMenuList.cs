/*
 * Table of named menu toggles where each row takes its text and on-state from an entry.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using static Promises.UnityEnumeratorPromiseExtensions;
using TalGameCommon;
using TalGameCommon.Utils;

public class UnityUICustomizeCharacterMenuList : UnityUITable<UnityUICustomizeCharacterMenuList.Entry> {
	public struct Entry {
		public string Id;
		public string Name;
		public string Type;
		public bool Active;
	}

	protected override void SetContent(int idx, Entry entry, GameObject contentEntry) {
		var item = contentEntry.GetComponent<UnityUICustomizeCharacterMenuListItem>();

		UnityUIHelper.SetText(item.MenuText, entry.Name.@_());
		// Rows are reused, so listeners are cleared before isOn is set. This keeps old callbacks
		// from firing; the listener added afterwards does nothing.
		item.MenuToggle.onValueChanged.RemoveAllListeners();
		item.MenuToggle.onValueChanged.AddListener((bool isOn) => {
		});
		item.MenuToggle.isOn = entry.Active;
	}

	protected override bool IsContentEntryEqual(Entry a, Entry b) {
		return a.Equals(b);
	}
}
