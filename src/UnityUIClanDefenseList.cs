/*
 * Draws one judgement history row in one of three ways: upcoming, not judged, or judged. Upcoming
 * rows show "N/A" and "upcoming" in ColorFuture. Rows not yet judged show dashes. Judged rows show
 * points and rank in ColorJudged. Every row gets a date and alternating background alpha.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Data;
using TalGameCommon.Utils;

public class UnityUIClanDefenseList : UnityUITable<ClanJudgementHistoryEntry>
{
    protected override void SetContent(int idx, ClanJudgementHistoryEntry entry, GameObject contentEntry)
    {
        UnityUIClanDefenseListItem component = contentEntry.GetComponent<UnityUIClanDefenseListItem>();
        // Round is zero-based for display, so Round 0 is shown as attack #1.
        component.Phase.text = string.Format("{0} #{1}", Tr._("INGAME_UI.ATTACK", new object[0]), entry.Round + 1);
        if (entry.IsInFuture)
        {
            UnityUIHelper.SetText(component.Amount, Tr._("INGAME_UI.N_A", new object[0]));
            UnityUIHelper.SetText(component.Rank, Tr._("INGAME_UI.UPCOMING", new object[0]));
            component.Phase.color = this.ColorFuture;
            component.Amount.color = this.ColorFuture;
            component.Date.color = this.ColorFuture;
            component.Rank.color = this.ColorFuture;
        }
        else if (!entry.WasJudged)
        {
            UnityUIHelper.SetText(component.Amount, "-");
            UnityUIHelper.SetText(component.Rank, "-");
        }
        else
        {
            component.Amount.text = entry.Points.ToString();
            // The rank gets a trailing period, so rank 3 appears as "3.".
            component.Rank.text = string.Format("{0}.", entry.Rank);
            component.Phase.color = this.ColorJudged;
            component.Amount.color = this.ColorJudged;
            component.Date.color = this.ColorJudged;
            component.Rank.color = this.ColorJudged;
        }
        // The formatted timestamp is passed through Tr._ as a translation key.
        UnityUIHelper.SetText(component.Date, Tr._(TimeUtils.FormatNice(entry.UnixTimestamp), new object[0]));
        foreach (Image image in component.Backgrounds)
        {
            image.color = ((idx % 2 == 0) ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 1f, 1f, 0.667f));
        }
    }

    protected override bool IsContentEntryEqual(ClanJudgementHistoryEntry a, ClanJudgementHistoryEntry b)
    {
        return a.Equals(b);
    }

    public Color ColorFuture = new Color(0.5f, 0.5f, 0.5f);

    public Color ColorJudged = new Color(0f, 1f, 0f);
}
