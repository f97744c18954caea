/*
 * Table that fills each schedule row from an EventScheduled entry. Rows of type "date", as built
 * by UnityUIEventSchedule, show only their padded long text. Event rows get an icon, a colour, a
 * start time, texts, a position and a tooltip. Every row gets alternating background transparency.
 */
using System.Linq;
using TalGameCommon.Data;
using TalGameCommon.Utils;
using UnityEngine;
using System;

public class UnityUIEventScheduleList : UnityUITable<EventScheduled>
{
    public Sprite DefaultIconSprite;

    protected override void SetContent(int idx, EventScheduled entry, GameObject contentEntry)
    {
        var entryScript = contentEntry.GetComponent<UnityUIEventScheduleEntry>();

        DateTime time = TimeUtils.UnixTimeStampToDateTime(entry.Timestamp);

        // The first marker whose eventName equals the entry type wins; with no match, the row's
        // DefaultColor is used.
        var marker = entryScript.ColorMarker.FirstOrDefault(it => it.eventName == entry.Type);
        Color color = marker != null ? marker.color : entryScript.DefaultColor;

        var isEvent = entry.Type != "date";
        if (isEvent)
        {

            if (entryScript.Icon != null)
            {
                var spriteName = string.Format("icon-{0}", entry.Type);
                // The sprite is looked up as icon-<type>. If neither it nor DefaultIconSprite
                // exists, the icon keeps whatever sprite it already had.
                if (UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.HasSpriteByName(spriteName))
                {
                    entryScript.Icon.sprite = UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName(spriteName);
                }
                else if (DefaultIconSprite != null)
                {
                    entryScript.Icon.sprite = DefaultIconSprite;
                }
            }

            if (entryScript.Time != null)
            {
                // Countdown rows leave the text to their own Refresh and only receive the
                // timestamp. Other rows show the clock time with padded minutes, such as 9:05.
                if (!entryScript.CountdownTimer)
                {
                    entryScript.Time.text = string.Format("{0}:{1:00}", time.Hour, time.Minute);
                }
                entryScript.Time.color = color;
                entryScript.timeStamp = entry.Timestamp;
            }

            if (entryScript.TextLong != null)
            {
                UnityUIHelper.SetText(entryScript.TextLong, entry.TextLong.@_());
            }
            if (entryScript.TextShort != null)
            {
                UnityUIHelper.SetText(entryScript.TextShort, entry.TextShort.@_());
            }
            if (entry.HasPosition && entryScript.PositionText != null)
            {
                // Coordinates are floored to whole numbers, so 12.7 and 3.2 show as 12 | 3.
                entryScript.PositionText.text = string.Format("{0} | {1}", Mathf.FloorToInt(entry.Position.X), Mathf.FloorToInt(entry.Position.Y));
            }
            if (entryScript.Tooltip != null)
            {
                entryScript.Tooltip.Title = entry.TextLong;
                entryScript.Tooltip.Description = string.Format("{0}\n{1}\n{2}", entry.Type, entry.Position, entry.Timestamp);
            }
        }
        else
        {
            if (entryScript.TextLong != null)
            {
                entryScript.TextLong.text = string.Format("  {0}  ", entry.TextLong.@_());
            }
        }

        // background
        foreach (var background in entryScript.Backgrounds)
        {
            // Even row indexes get full alpha and odd ones 0.667, which gives alternating stripes.
            background.color = (idx % 2 == 0) ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 1f, 1f, 0.667f);
        }

        // content visibility
        if (entryScript.Icon != null)
        {
            // Date rows hide the icon, time, position and short text, leaving only the long text.
            // Position text is also hidden for events without a position.
            entryScript.Icon.gameObject.SetActive(isEvent);
        }
        if (entryScript.Time != null)
        {
            entryScript.Time.gameObject.SetActive(isEvent);
        }
        if (entryScript.PositionText != null)
        {
            entryScript.PositionText.gameObject.SetActive(entry.HasPosition && isEvent);
        }
        if (entryScript.TextShort != null)
        {
            entryScript.TextShort.gameObject.SetActive(isEvent);
        }
    }

    protected override bool IsContentEntryEqual(EventScheduled a, EventScheduled b)
    {
        // Two entries count as equal exactly when EventScheduled.Equals says so.
        return a.Equals(b);
    }
}
