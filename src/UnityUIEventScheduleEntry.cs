/*
 * Represents one row of the event schedule. When CountdownTimer is set, it rewrites Time every
 * second with the time left until timeStamp, measured against the server clock from GameTime.
 */
using System;
using System.Collections.Generic;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UnityUIEventScheduleEntry : MonoBehaviour
{
    [Serializable]
    public class colorStruct
    {
        public string eventName;
        public Color color;
    }

    public Image Icon;
    public TextMeshProUGUI Time;
    public TextMeshProUGUI TextLong;
    public TextMeshProUGUI TextShort;
    public TextMeshProUGUI PositionText;
    public UnityUITooltipStatic Tooltip;
    public List<colorStruct> ColorMarker;
    public Color DefaultColor;
    public Image[] Backgrounds;
    string timeText;
    float hours;
    float minutes;
    float seconds;
    public int timeStamp;
    public float HoursToShowMinutes = 10f;

    public bool CountdownTimer = false;
    public void Start()
    {
        if (CountdownTimer)
        {
            InvokeRepeating("Refresh", 1f, 1f);
            // Called once directly so the text appears without waiting a second for the first
            // repeat.
            Refresh();
        }
    }

    void Refresh()
    {

        // Rows in an inactive part of the hierarchy skip the update, but the repeat keeps being
        // scheduled.
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        if (UKUnitySingletonManuallyCreated<GameTime>.Instance != null && this.Time != null)
        {
            int timeLeft = this.timeStamp - UKUnitySingletonManuallyCreated<GameTime>.Instance.ServerUnixTimestamp;


            // Uses integer division on the seconds left: 3725 gives 1 hour, 2 minutes and 5
            // seconds.
            hours = Mathf.Floor(timeLeft / 60 / 60);
            minutes = Mathf.Floor((timeLeft / 60) % 60);
            seconds = Mathf.Floor(timeLeft % 60);

            // With HoursToShowMinutes at 10, eleven hours shows as "11h", 3725 seconds as "1h
            // 02m", and 125 seconds as "2:05".
            if (hours >= HoursToShowMinutes)
            {
                timeText = string.Format("{0}h", hours);

            }
            else if (hours >= 1f)
            {
                timeText = string.Format("{0}h {1:00}m", hours, minutes);

            }
            else
            {
                timeText = string.Format("{0}:{1:00}", minutes, seconds);

            }

            UnityUIHelper.SetText(this.Time, timeText);
        }
    }
}
