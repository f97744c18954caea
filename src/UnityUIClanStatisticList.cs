/*
 * A table that writes each Entry into a UnityUIClanStatisticListItem row, with the rank as "#n",
 * plus the name and the score. Row backgrounds are striped by row index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIClanStatisticList : UnityUITable<UnityUIClanStatisticList.Entry> {
	public struct Entry {
		public int Rank;
		public string Name;
		public int Score;
	}

	protected override void SetContent(int idx, Entry entry, GameObject contentEntry) {
		UnityUIClanStatisticListItem uiEntry = contentEntry.GetComponent<UnityUIClanStatisticListItem>();

		uiEntry.Rank.text = string.Format("#{0}", entry.Rank.ToString());
		uiEntry.Name.text = entry.Name;
		uiEntry.Score.text = entry.Score.ToString();

        foreach (var background in uiEntry.Backgrounds)
        {
            // Even rows are opaque and odd rows use alpha 0.667, the same striping as the
            // recruiting list.
            background.color = (idx % 2) == 0 ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 1f, 1f, 0.667f);
        }
    }

	/// <summary>
	/// Uses the default struct equality over Rank, Name and Score.
	/// </summary>
	protected override bool IsContentEntryEqual(Entry a, Entry b) {
		return a.Equals(b);
	}
}
