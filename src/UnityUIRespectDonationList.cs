/*
 * Fills each row of a respect history table from a RespectHistoryEntry: the name with an optional
 * tag, the points, a formatted date and an alternating background transparency.
 */
using TalGameCommon.Data;
using UnityEngine;
using UnityEngine.UI;
using System;

using TMPro;

public class UnityUIRespectDonationList : UnityUITable<RespectHistoryEntry>
{
    protected override void SetContent(int idx, RespectHistoryEntry entry, GameObject contentEntry)
    {
        var item = contentEntry.GetComponent<UnityUIRespectListItem>();

        // Both flags are joined without a space: a random clan entry becomes "Name (randomclan)",
        // while an entry with neither flag shows just its name.
        string modifier = string.Format("{0}{1}", entry.IsRandom ? "random" : "", entry.IsClan ? "clan" : "");
        if (string.IsNullOrEmpty(modifier))
        {
            item.Name.SetText(entry.Name);
        }
        else
        {
            item.Name.SetTextFormat("{0} ({1})", entry.Name, modifier);
        }
        item.Amount.text = entry.Points.ToString();
        item.Date.text = TimeUtils.FormatNice(entry.UnixTimestamp);

        // Even rows are opaque and odd rows use alpha 0.667, so index 0 is opaque and index 1 is
        // translucent.
        foreach (var bg in item.Backgrounds)
            bg.color = (idx % 2 == 0) ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0.667f);
    }

    protected override bool IsContentEntryEqual(RespectHistoryEntry a, RespectHistoryEntry b)
    {
        return a.Equals(b);
    }
}
