/*
 * Builds the rows for an event schedule table. Events are sorted by timestamp, optionally
 * interleaved with a date row for each later day, capped at MaxEvents, and handed to EventList.
 * The list is filled once at Start from the schedule manager and again on every schedule change
 * message.
 */
using System;
using TalGameCommon.Data;
using TalGameCommon.Utils;
using UnityEngine;
using System.Linq;

public class UnityUIEventSchedule : MonoBehaviour
{
    public UnityUIEventScheduleList EventList;
    public int MaxEvents;
    public int MinutesUpcoming = 60;
    public bool HasDateBreaker = true;

    void Start()
    {
        if (UKUnitySingletonManuallyCreated<EventScheduleManager>.Instance != null)
        {
            EntriesUpdate(UKUnitySingletonManuallyCreated<EventScheduleManager>.Instance.GetData());
        }
        UKMessenger.AddListener<EventSchedule>("ui.eventSchedule.changed", gameObject, EntriesUpdate);
    }

    public void EntriesUpdate(TalGameCommon.Data.EventSchedule eventSchedule)
    {
        // The sorted list replaces Events on the passed schedule object itself.
        eventSchedule.Events = eventSchedule.Events.OrderBy(it => it.Timestamp).ToList();

        int dayToday = 0;

        var entries = new System.Collections.Generic.List<EventScheduled>();
        var num = 0;
        foreach (var entry in eventSchedule.Events)
        {
            // Day offset from today in whole UTC days of Unix time: an event two days after today
            // gives 2.
            var day = Mathf.FloorToInt(entry.Timestamp / 60 / 60 / 24) - Mathf.FloorToInt(TimeUtils.UnixTimestamp() / 60 / 60 / 24);
            // Events today never get a date row, because dayToday starts at 0. A row is added only
            // when an event falls on a later day than the last date row.
            if (HasDateBreaker && dayToday < day)
            {
                dayToday = day;
                entries.Add(this.CreateDate(day, entry.Timestamp));
            }
            entries.Add(entry);
            num++;

            // MaxEvents 0 means no limit, and date rows do not count toward it.
            if (MaxEvents != 0 && num >= MaxEvents)
            {
                break;
            }
        }

        if (EventList != null)
        {
            EventList.List.@set = entries;
        }
    }

    public EventScheduled CreateDate(int days, int unixTimestamp)
    {
        DateTime date = TimeUtils.UnixTimeStampToDateTime(unixTimestamp);

        EventScheduled returnEntry = new EventScheduled()
        {

        };

        string sDay = "unknown";
 

        // Day 1 is labelled Tomorrow and later days by weekday name; 0 or negative values keep
        // "unknown".
        if (days == 1)
        {
            sDay = "Tomorrow";
        }

        if(days > 1)
        {
            sDay = date.DayOfWeek.ToString();
        }

        string month = TimeUtils.FormatNiceMonthShort(date.Month);

        returnEntry.TextLong = string.Format("{0} ({1} {2})", sDay, month, date.Day);
        returnEntry.Type = "date";

        return returnEntry;
    }
}
