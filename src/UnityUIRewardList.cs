/*
 * Fills reward table rows with a translated name, a type label, the unlock state or required fame,
 * artwork chosen by type, and an icon tint.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TalGameCommon.Utils;

using TMPro;

public class UnityUIRewardList : UnityUITable<UnityUIRewardList.Entry>
{
	/// <summary>
	/// Entry that defines a reward.
	/// </summary>
	public struct Entry
	{
		public string Id;
		public string Name;
		public string Type;
		public int UnlockXp;
		public string Image;
		public string Text;
		public bool IsUnlocked;
		public Color Color;
	}

	protected override void SetContent(int idx, Entry entry, GameObject contentEntry)
	{
		var item = contentEntry.GetComponent<UnityUIRewardListItem>();
		// Maps reward type ids to label keys; a type missing here, such as image, leaves the row's
		// Type text as it was.
		Dictionary<string, string> Types = new Dictionary<string, string>
		{
			{"name_color", "Color"},
			{"background", "Background"},
			{"avatar", "Avatar"},
			{"frame", "Frame"},
			{"title", "Title"}
		};

		item.Title.SetText(entry.Name.t());
		if (Types.ContainsKey(entry.Type))
			item.Type.SetText(Types[entry.Type].t());
		// Unlocked rewards show a fixed label; others show the fame value from UnlockXp inserted
		// into the translated template.
		if (entry.IsUnlocked)
			item.UnlockXp.SetText("MENU.UNLOCKED".t());
		else
			item.UnlockXp.SetTextFormat("MENU.UNLOCKED_AT_FAME".t(), entry.UnlockXp);

		// Picture types load their artwork by URL or sprite name, name colours and titles share
		// one title icon, and any other type hides the Content object.
		if (entry.Type == "image" || entry.Type == "avatar" || entry.Type == "frame" || entry.Type == "background")
		{
			UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.SetImageByUrlOrName(entry.Image, item.Artwork);
			item.Content.SetActive(true);
		}
		else if (entry.Type == "name_color" || entry.Type == "title")
		{
			item.Artwork.sprite = UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName("icon_reward-title");
			item.Content.SetActive(true);
		}
		else item.Content.SetActive(false);

		item.Icon.color = entry.Color;
	}

	protected override bool IsContentEntryEqual(Entry a, Entry b)
	{
		return a.Equals(b);
	}

}
