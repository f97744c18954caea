/*
 * Shows a countdown to the end of the server's open time. It refreshes once a second while
 * UIObject is active and the server uses open time.
 */
using PrilaRia;
using UnityEngine;
using TMPro;

public class UnityUIOpenTimeHUD : MonoBehaviour
{
	public GameObject UIObject;
	public TextMeshProUGUI Text;

	void Start()
	{
		var enabled = LoadingState.Instance.ServerInfo.UsesOpenTime;
		UIObject.SetActive(enabled);
		if(enabled)
		{
			Refresh();
		}

		// Scheduled even when the HUD starts disabled; Refresh then returns early until UIObject
		// is active in the hierarchy.
		InvokeRepeating("Refresh", 1f, 1f);
	}

	private void Refresh()
	{
		if (LoadingState.Instance == null)
		{
			return;
		}
		if (LoadingState.Instance.ServerInfo == null)
		{
			return;
		}
		if (!UIObject.activeInHierarchy)
		{
			return;
		}
		// The target is the hour after OpenTimeEnd, converted from UTC to local time; if the
		// current hour is past it, the same hour tomorrow is used. Example: with a closing hour of
		// 22, at 21:30 it shows 1800 seconds, and at 23:10 it shows 22 h 50 min.
		var closingHourLocal = TimeUtils.UtcHourToLocalHour(LoadingState.Instance.ServerInfo.OpenTimeEnd + 1);
		var dateTimeNow = System.DateTime.Now;
		System.DateTime openTimeEndTime;
		if (dateTimeNow.Hour <= closingHourLocal)
		{
			openTimeEndTime = new System.DateTime(dateTimeNow.Year, dateTimeNow.Month, dateTimeNow.Day, closingHourLocal, 0, 0, System.DateTimeKind.Local);
		}
		else
		{
			openTimeEndTime = new System.DateTime(dateTimeNow.Year, dateTimeNow.Month, dateTimeNow.Day, closingHourLocal, 0, 0, System.DateTimeKind.Local).AddDays(1);
		}
		var difference = openTimeEndTime - dateTimeNow;
		var left = TimeUtils.FormatCountdownNice((int)difference.TotalSeconds);

		UnityUIHelper.SetText(Text, left);
	}
}
