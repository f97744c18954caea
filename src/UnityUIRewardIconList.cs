using UnityEngine;
using UnityEngine.UI;

using TMPro;

/// <summary>
/// Table of reward markers, each placed by slider value and tinted by color.
/// </summary>
public class UnityUIRewardIconList : UnityUITable<UnityUIRewardIconList.Entry>
{
	/// <summary>
	/// Entry description
	/// </summary>
	public struct Entry
	{
		public float Position;
		public Color Color;
	}

	protected override void SetContent(int idx, Entry entry, GameObject contentEntry)
	{
		var item = contentEntry.GetComponent<UnityUIRewardIconListItem>();

		// Weird hack to undo scaling for the GUI glare
		UnityUIHelper.ResetTransform(item.Slider.GetComponent<RectTransform>());

		item.Icon.color = entry.Color;
		item.Slider.value = entry.Position;
	}

	/// <summary>
	/// Struct equality compares Position and Color by value.
	/// </summary>
	protected override bool IsContentEntryEqual(Entry a, Entry b)
	{
		return a.Equals(b);
	}


}
