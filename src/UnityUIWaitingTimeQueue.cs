/*
 * Shows the login queue status from waiting_queue_info messages: either a closed notice with the
 * opening hours, or the player's place and a rough wait estimate. Each message replaces every
 * cached field and redraws the text.
 */
using UnityEngine;
using TMPro;
using TalGameCommon.Data;
using TalGameCommon.Utils;
using TalGameCommon.Utils.Base;
using TalGame.Common;

public class UnityUIWaitingTimeQueue: MonoBehaviour
{
    public TextMeshProUGUI Text;

    /// <summary>
    /// These are translated once, when the component is constructed, and not on each refresh.
    /// </summary>
    string estimatedTimeUnknown = Tr._("currently unknown");
    string estimatedTimeNearlyDone = Tr._("less than 1 minute");
    string estimatedTimeMinutes = Tr._("{0} minutes");

    int position;
    int estimatedWaitingTime;
    bool usesOpenTime;
    int openTimeStart;
    int openTimeEnd;
    int openNowHour;

    void Start()
    {
        UKMessenger.AddListener<WaitingQueueInfo>("waiting_queue_info", gameObject, (info) =>
        {
            position = info.Position;
            estimatedWaitingTime = info.WaitingTimeSeconds;
            usesOpenTime = info.UsesOpenTime;
            openTimeStart = info.OpenTimeStart;
            openTimeEnd = info.OpenTimeEnd;
            openNowHour = info.OpenNowHour;
            Refresh();
        });
    }

    void Refresh()
    {
        string estimatedTime = "???";

        if (usesOpenTime && !TimeUtils.IsBetween24Hour(openNowHour, openTimeStart, openTimeEnd))
        {
            // Hours are converted from UTC to local time, and the end shown is openTimeEnd + 1;
            // for example, start 8 and end 21 read as 08:00 and 22:00 before conversion.
            UnityUIHelper.SetText(Text, Tr._("UI.LOGIN_QUEUE_CLOSED", string.Format("{0:00}:00", TimeUtils.UtcHourToLocalHour(openTimeStart)), string.Format("{0:00}:00", TimeUtils.UtcHourToLocalHour(openTimeEnd + 1))));
        }
        else
        {
            // Zero or negative seconds count as unknown and under 60 as less than a minute;
            // otherwise minutes round up, so 61 seconds gives 2 minutes.
            if (estimatedWaitingTime <= 0)
            {
                estimatedTime = estimatedTimeUnknown;
            }
            else if (estimatedWaitingTime < 60)
            {
                estimatedTime = estimatedTimeNearlyDone;
            }
            else
            {
                estimatedTime = string.Format(estimatedTimeMinutes, Mathf.CeilToInt(estimatedWaitingTime / 60f));
            }

            // The place shown is the position minus one, so position 1 reads as 0.
            UnityUIHelper.SetText(Text, Tr._("UI.LOGIN_QUEUE_OPEN", position - 1, estimatedTime));
        }
    }
}
