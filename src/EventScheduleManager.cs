/*
 * Merges server-wide scheduled events with locally added one-shot events into one list and
 * broadcasts it to the UI on each change. Global events arrive through the messenger, and one-shot
 * events are added or removed by id. Refresh keeps only events that have not passed and records
 * the earliest remaining timestamp, and a once-per-second check re-runs Refresh when that time has
 * gone by, so expired events drop out. The class also opens and closes the event schedule window.
 * In testing mode it serves fixed sample data instead of the merged list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using PrilaRia;
using TalGameCommon.Data;
using TalGameCommon.Utils;
using UnityEngine;
using static TalGameCommon.Utils.Tr;

public class EventScheduleManager : UKUnitySingletonManuallyCreated<EventScheduleManager>
{
    UnityUIWindow eventScheduleWindow;

    EventSchedule globalEvents;
    Dictionary<string, EventScheduled> oneshotEventMap;

    EventSchedule mergedEvents;

    public string LangEventSchedule;
    public string LangHelp;

    public bool IsTesting = false;

    /// <summary>
    /// Earliest timestamp still in the merged list, or int.MaxValue when it is empty, which keeps
    /// the per-second check from firing.
    /// </summary>
    public int smallestTimestamp;

    public string SoundComplete;

    /// <summary>
    /// Runs as a coroutine. Its setup finishes in the first frame, and it then loops forever,
    /// rebroadcasting every 5 seconds only while IsTesting is set.
    /// </summary>
    public IEnumerator Start()
    {
        // Both timers first fire after 60 seconds. After that, one repeats every hour and the
        // other every minute.
        InvokeRepeating("UpdateLocalEventsHourly", 60, 60 * 60);
        InvokeRepeating("UpdateLocalEventsMinutely", 60, 60);

        globalEvents = new EventSchedule()
        {
            Events = new List<EventScheduled>()
        };

        mergedEvents = new EventSchedule()
        {
            Events = new List<EventScheduled>()
        };

        oneshotEventMap = new Dictionary<string, EventScheduled>();

        UKMessenger.AddListener<EventSchedule>("eventSchedule.global.update", this.gameObject, UpdateGlobalEvents);

        UKMessenger.AddListener<EventScheduled>("eventSchedule.oneshot.add", this.gameObject, OneshotEventAdd);

        UKMessenger.AddListener<string>("eventSchedule.oneshot.remove", this.gameObject, OneshotEventRemove);

        InvokeRepeating("CheckIfTimestampReached", 1, 1);

        while (true)
        {
            if (IsTesting)
            {
                NotifyChange();
            }

            yield return new WaitForSeconds(5);
        }
    }

    /// <summary>
    /// Example: smallestTimestamp is 1500. At now 1500 nothing happens, and at 1501 Refresh drops
    /// that event and picks the next earliest one.
    /// </summary>
    private void CheckIfTimestampReached()
    {
        if (smallestTimestamp < UnixTimestamp())
        {
            Refresh();
        }
    }

    /// <summary>
    /// One-shot events are keyed by Id, so adding an existing id replaces the earlier event.
    /// </summary>
    private void OneshotEventAdd(EventScheduled scheduledEvent)
    {
        oneshotEventMap[scheduledEvent.Id] = scheduledEvent;

        Refresh();
    }

    private void OneshotEventRemove(string id)
    {
        oneshotEventMap.Remove(id);

        Refresh();
    }

    /// <summary>
    /// Stores the incoming list object itself rather than a copy, then rebuilds the merged view.
    /// </summary>
    public void UpdateGlobalEvents(EventSchedule eventSchedule)
    {
        globalEvents.Events = eventSchedule.Events;

        Refresh();
    }

    /// <summary>
    /// Prefers server time from GameTime when it exists, so event times match the server clock, and
    /// falls back to local time otherwise.
    /// </summary>
    private int UnixTimestamp()
    {
        return UKUnitySingletonManuallyCreated<GameTime>.Instance != null ? UKUnitySingletonManuallyCreated<GameTime>.Instance.ServerUnixTimestamp : TimeUtils.UnixTimestamp();
    }

    /// <summary>
    /// Testing data is rebuilt on every call, with times relative to now, so it never expires.
    /// </summary>
    public EventSchedule GetData()
    {
        if (IsTesting)
        {
            return new EventSchedule()
            {
                Events = new List<EventScheduled>()
                {
                    new EventScheduled()
                    {
                        TextLong = "test1",
                        Timestamp = UnixTimestamp() + 3600,
                        Type = "whatever",

                        HasPosition = true,
                        Position = new TalGameCommon.Data.Core.Vec2(100, 200),
                        
                        TextShort = "lootable"
                    },
                    new EventScheduled()
                    {
                        TextLong = "test2",
                        Timestamp = UnixTimestamp() + 7200,
                        Type = "whatever",

                        HasPosition = false,
                    },
                    new EventScheduled()
                    {
                        TextLong = "Settlement fight",
                        Timestamp = UnixTimestamp() + 36000,
                        Type = "settlement",

                        HasPosition = false,
                    },
                    new EventScheduled()
                    {
                        TextLong = "World end fight",
                        Timestamp = UnixTimestamp() + 24 * 3600,
                        Type = "end",

                        HasPosition = false,
                    }
                }
            };
        }

        return mergedEvents;
    }

    /// <summary>
    /// Example: now is 1000, global events are at 900 and 1500, and a one-shot is at 2000. The
    /// merged list gets 1500 and 2000, and smallestTimestamp becomes 1500. An event whose time
    /// equals now is kept.
    /// </summary>
    private void Refresh()
    {
        mergedEvents.Events.Clear();

        var utNow = UnixTimestamp();

        smallestTimestamp = int.MaxValue;

        if (globalEvents.Events != null)
        {
            foreach (var ge in globalEvents.Events)
            {
                if (ge.Timestamp < utNow) continue;

                smallestTimestamp = Mathf.Min(smallestTimestamp, ge.Timestamp);

                if (mergedEvents.Events.Contains(ge)) continue;

                mergedEvents.Events.Add(ge);
            }
        }

        if (oneshotEventMap != null)
        {
            bool hadSth = false;

            foreach (var ge in oneshotEventMap.Values)
            {
                if (ge.Timestamp < utNow) continue;

                smallestTimestamp = Mathf.Min(smallestTimestamp, ge.Timestamp);

                hadSth = true;

                if (mergedEvents.Events.Contains(ge)) continue;

                mergedEvents.Events.Add(ge);
            }

            // When no one-shot entry is current, the whole map is emptied, which discards expired
            // one-shots.
            if (!hadSth)
            {
                oneshotEventMap.Clear();
            }
        }

        NotifyChange();
    }

    private void NotifyChange()
    {
        UKMessenger.Broadcast("ui.eventSchedule.changed", GetData());
    }

    /// <summary>
    /// Unity's null comparison also treats a destroyed window as closed.
    /// </summary>
    public bool IsEventScheduleOpen
    {
        get
        {
            return eventScheduleWindow != null && eventScheduleWindow.gameObject != null;
        }
    }

    public void ToggleEventSchedule()
    {
        if (IsEventScheduleOpen)
        {
            CloseEventSchedule();
        }
        else
        {
            OpenEventSchedule();
        }
    }

    /// <summary>
    /// Closes from any other window are ignored. The field is only cleared when the closing window
    /// carries the event schedule component.
    /// </summary>
    void Window_EvClose(UnityUIWindow window)
    {
        if (window.GetComponent<UnityUIEventSchedule>() == null) return;

        eventScheduleWindow = null;
    }

    /// <summary>
    /// When no window is open, the null access throws and the empty catch swallows it, so this can
    /// be called at any time. The finally block always clears the field.
    /// </summary>
    public void CloseEventSchedule()
    {
        try
        {
            eventScheduleWindow.EvClose -= Window_EvClose;

            eventScheduleWindow.Close();
        }
        catch { }
        finally
        {
            eventScheduleWindow = null;
        }
    }

    /// <summary>
    /// Closes any existing window first so only one schedule window is tracked. It then builds the
    /// window from the "EventSchedule" template and subscribes to its close event.
    /// </summary>
    public void OpenEventSchedule()
    {
        CloseEventSchedule();

        var properties = UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.GetByName("EventSchedule");
        var templatesInstance = Instantiate<GameObject>(properties);
        var props = templatesInstance.GetComponent<UnityUIProperties>();

        var window = UKUnitySingletonManuallyCreated<UnityUIWindowManager>.Instance.CreateWindow(props, _(LangEventSchedule), null, _(LangHelp), "WindowDefault", templatesInstance, "eventSchedule");


        eventScheduleWindow = window;
        window.EvClose += Window_EvClose;

        window.SetTitle(_(LangEventSchedule));
    }

    #region timer

    /// <summary>
    /// Outside InGame it does nothing. Otherwise it queries respect info and, when that query is
    /// done, replaces the one-shot event with the fixed id. The new event uses the end of the
    /// respect phase as its time.
    /// </summary>
    private void UpdateLocalEventsHourly()
    {
        if (UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance == null || UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.State != PrilaRia.GameState.InGame)
        {
            return;
        }

        UnityUIRespectDonation.PromQueryGeneralRespectInfo(false).Done(i =>
        {
            OneshotEventRemove("local-respect-donation-random");

            OneshotEventAdd(new EventScheduled()
            {
                Id = "local-respect-donation-random",

                HasPosition = false,

                TextLong = _("EVENT.RANDOM_UNSPENT_RESPECT_LONG"),
                TextShort = _("EVENT.RANDOM_UNSPENT_RESPECT"),

                Timestamp = i.UnixTimestampEndOfRespectPhase,

                Type = "local-respect",
            });
        });
    }

    private void UpdateLocalEventsMinutely()
    {
        if (UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance == null || UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.State != PrilaRia.GameState.InGame)
        {
            return;
        }
    }

    #endregion
}
