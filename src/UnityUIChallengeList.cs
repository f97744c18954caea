/*
 * Fills each row of the challenge list from an Entry. It picks one of three panels (buy offer,
 * locked teaser or normal challenge), then sets the name, remaining time, reward, progress and
 * description, and colours the row by challenge period. Locked entries get a period worked out
 * from their duration and a formatted lock message, while other entries use their own type. The
 * redraw button is rewired on every fill and calls the enclosing challenges draft.
 */
using System;
using TalGame.Common.Api;
using TalGameCommon.Utils;
using UnityEngine;

public class UnityUIChallengeList : UnityUITable<UnityUIChallengeList.Entry>
{
    protected override void SetContent(int idx, Entry entry, GameObject contentEntry)
    {
        UnityUIChallengeListItem unityUIChallengeListItem = contentEntry.GetComponent<UnityUIChallengeListItem>();

        // IsBuy is checked before Locked, so a buy entry shows only the buy panel.
        if (entry.IsBuy)
        {
            unityUIChallengeListItem.Challenge.SetActive(false);
            unityUIChallengeListItem.Locked.SetActive(false);
            unityUIChallengeListItem.BuyNow.SetActive(true);
        }
        else if (entry.Locked)
        {
            unityUIChallengeListItem.Challenge.SetActive(false);
            unityUIChallengeListItem.Locked.SetActive(true);
            unityUIChallengeListItem.BuyNow.SetActive(false);
        }
        else
        {
            unityUIChallengeListItem.Challenge.SetActive(true);
            unityUIChallengeListItem.Locked.SetActive(false);
            unityUIChallengeListItem.BuyNow.SetActive(false);
        }
        
        string type = "";
        int diff;
        // A locked entry's period comes from its length in seconds: over 7 days is monthly, over 1
        // day is weekly, anything else is daily. For example, a span of 259200 s (3 days) gives
        // weekly.
        if (entry.Type == "locked")
        {
            diff = entry.UnixTimestampEnd - entry.UnixTimestampStart;
            if (diff > 7 * 24 * 60 * 60)
            {
                type = "monthly";
            }
            else if (diff > 24 * 60 * 60)
            {
                type = "weekly";
            }
            else
            {
                type = "daily";
            }
        }
        else
        {
            type = entry.Type;
        }

        // The name key uses entry.Type as given, so a locked entry looks up MENU.LOCKED, not the
        // derived period.
        UnityUIHelper.SetText(unityUIChallengeListItem.EventName, Tr._(string.Format("MENU.{0}", entry.Type.ToUpper())));
        if (entry.UnixTimestampEnd > 0)
        {
            unityUIChallengeListItem.EventTime.gameObject.SetActive(true);
            UnityUIHelper.SetText(unityUIChallengeListItem.EventTime, TimeUtils.FormatNice(entry.UnixTimestampEnd));
        }
        else
        {
            unityUIChallengeListItem.EventTime.gameObject.SetActive(false);
        }
        UnityUIHelper.SetText(unityUIChallengeListItem.TitleText, Tr._(entry.Name));
        UnityUIHelper.SetText(unityUIChallengeListItem.XP, entry.Locked ? "?": string.Format("{0}",entry.Xp));
        // Progress is an integer percentage, so 3 of 4 gives 75%.
        UnityUIHelper.SetTextFormat(unityUIChallengeListItem.ProgressValueText, "{0}%", entry.ScoreCurrent * 100 / entry.ScoreGoal);

        // Remaining time is cut into whole units and shows at most two of them. For example, 93784
        // s left gives 1563 minutes, 26 hours and 1 day; hours become 26-24=2, so the text is "1d
        // 2h". A second unit of zero is dropped, as in "3h".
        float mins = Mathf.Floor((entry.UnixTimestampEnd - TimeUtils.UnixTimestamp()) / 60);
        float hours = Mathf.Floor(mins / 60);
        float days = Mathf.Floor(hours / 24);
        string timeLeft;
        if (days >= 1)
        {
            hours = Mathf.Floor(hours - days * 24);
            timeLeft = (hours == 0) ? string.Format("{0:0.}d", days) : string.Format("{0:0.}d {1:0.}h", days, hours);
        }
        else if (hours >= 1)
        {
            mins = Mathf.Floor(mins - hours * 60);
            timeLeft = (mins == 0) ? string.Format("{0:0.}h", hours) : string.Format("{0:0.}h {1:0.}m", hours, mins);
        }
        else
        {
            timeLeft = string.Format("{0:0.}m", mins);
        }
        
        // Any type other than daily, weekly or monthly keeps the item's DefaultColor.
        Color typecolor = unityUIChallengeListItem.DefaultColor;

        switch (type)
        {
            case "daily":
                typecolor = unityUIChallengeListItem.DailyColor;
                break;
            case "weekly":
                typecolor = unityUIChallengeListItem.WeeklyColor;
                break;
            case "monthly":
                typecolor = unityUIChallengeListItem.MonthlyColor;
                break;
        }

        // This replaces the end-time text set above with the remaining time.
        UnityUIHelper.SetText(unityUIChallengeListItem.EventTime, timeLeft);
        if (!entry.Locked)
        {
            UnityUIHelper.SetText(unityUIChallengeListItem.DescriptionText, Tr._(entry.Text));
        }
        else
        {
            // The translated lock text is a format string that receives, in order, the period
            // colour as a string, the translated period name and the remaining time.
            UnityUIHelper.SetText(unityUIChallengeListItem.LockText, string.Format(Tr._(entry.Text), UnityUIHelper.ColorToString(typecolor), Tr._(string.Format("MENU.{0}",type.ToUpper())), timeLeft));
        }
        
        UnityUIHelper.SetColor(unityUIChallengeListItem.EventName, typecolor, 0.1f);
        UnityUIHelper.SetColor(unityUIChallengeListItem.Line, typecolor, 0.1f);
        UnityUIHelper.SetColor(unityUIChallengeListItem.IconColor, typecolor, 0.1f);

        // Listeners are cleared first so a row filled again does not keep the redraw callback of
        // an earlier entry. The button is shown only when the entry allows a redraw.
        unityUIChallengeListItem.RefreshButton.onClick.RemoveAllListeners();
        if (entry.CanRedraw)
        {
            unityUIChallengeListItem.RefreshButton.onClick.AddListener(() =>
            {
                GetComponentInParent<UnityUIChallengesDraft>().RequestRedraw(entry.Id);
            });
        }
        unityUIChallengeListItem.RefreshButton.gameObject.SetActive(entry.CanRedraw);
    }

    /// <summary>
    /// Struct equality compares every field of Entry.
    /// </summary>
    protected override bool IsContentEntryEqual(Entry a, Entry b)
    {
        return a.Equals(b);
    }

    public struct Entry
    {
        public string Id;
        public string Name;
        public int UnixTimestampStart;
        public int UnixTimestampEnd;
        public string Group;
        public string Type;
        public int ScoreCurrent;
        public int ScoreGoal;
        public int Xp;
        public string Image;
        public bool CanRedraw;
        public string Text;
        public bool Locked;
        public bool IsBuy;
    }
}
