/*
 * Shows the current phase of a siege event from key/value data held by a parent UnityUIInfoHUD,
 * and counts down the closing time once a second during the timed phase. OnRestart must run first,
 * because it stores the parent data source that OnInfoTextChanged reads. OnInfoTextChanged copies
 * every value into fields, writes the phase texts and picks which panels are shown. Refresh then
 * uses the stored close time and duration limit to size, label and colour the countdown bar.
 * GetDateTime formats event timestamps relative to the server's current day.
 */
using System;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UnityUISiegeTentHUD : MonoBehaviour {
	public Text Title;

	public GameObject TimePanel;
	public Image TimeImage;
	public RectTransform TimeRect;
	public Text TimeText;

	public GameObject AttackerPanel;
	public Text AttackerText;
	public GameObject OwnerPanel;
	public Text OwnerText;

	public GameObject NextEventPanel;
	public Text NextEvent;
	public Color TimeColor;
	public Color TimeColorCritical;

	private UnityUIInfoHUD dataInfo;
	private int phase,
		attackerScore,
		ownerScore,
		nextEventUnixtime,
		nextCloseUnixtime;
	private float duration,
		durationLimit;
	private string title, state;

	void Start() {
		OnRestart();
		// Refresh runs after one second and then every second, so the countdown updates without
		// any new data arriving.
		InvokeRepeating("Refresh", 1f, 1f);
	}

	void OnRestart() {
		dataInfo = GetComponentInParent<UnityUIInfoHUD>();
		Refresh();
	}

	void Refresh() {
		// Skips all work while the HUD is hidden, so inactive panels are not updated.
		if (!gameObject.activeInHierarchy) {
			return;
		}
		// Seconds until close, measured against the server clock rather than the local clock.
		int timeleft = nextCloseUnixtime -
			UKUnitySingletonManuallyCreated<GameTime>.Instance.ServerUnixTimestamp;
		// Only phase 3 shows the countdown. In other phases the bar and text keep their last
		// values, and the panel is hidden by OnInfoTextChanged.
		if (phase == 3) {
			// The bar width is the remaining fraction of durationLimit, capped at 1, times a full
			// width of 126. For example, 600 s left of 1200 gives a width of 63. If durationLimit
			// is 0 and time is left, the division gives infinity, which the cap turns into a full
			// bar.
			UnityUIHelper.SetSizeDelta(
				TimeRect,
				new Vector2(Mathf.Min(1f, timeleft / durationLimit) * 126f, -2f),
				0.1f
			);
			// timeleft / 60 is integer division, so the minutes are already whole. For example,
			// 605 s shows as "10:05".
			UnityUIHelper.SetTextFormat(
				TimeText,
				"{0}:{1:00}",
				Mathf.Floor(timeleft / 60),
				Mathf.Floor(timeleft % 60)
			);
			// The bar switches to the critical colour once less than five minutes (300 s) remain.
			UnityUIHelper.SetColor(TimeImage, timeleft >= 5 * 60 ? TimeColor : TimeColorCritical, 0.1f);
		}
	}

	void OnInfoTextChanged() {
		// All values are read before any text is built, so every branch below sees the same
		// snapshot.
		phase = dataInfo.GetDataInteger("phase");
		title = dataInfo.GetDataString("title");
		state = dataInfo.GetDataString("state");
		attackerScore = dataInfo.GetDataInteger("attacker");
		ownerScore = dataInfo.GetDataInteger("owner");
		nextEventUnixtime = dataInfo.GetDataInteger("eventTime");
		nextCloseUnixtime = dataInfo.GetDataInteger("closeTime");
		durationLimit = dataInfo.GetDataFloat("durationLimit");
		// This is the default title. Phases 1, 2, 4 and 5 overwrite it, while phase 3 and unknown
		// phases keep it.
		UnityUIHelper.SetText(Title, Tr._(title));
		if (phase == 1) {
			UnityUIHelper.SetTextFormat(
				Title,
				"{0}\n({1})",
				Tr._(title),
				Tr._("EVENT.BRING_WAR_OFFERING")
			);
			UnityUIHelper.SetTextFormat(
				NextEvent,
				"{0} {1} {2}",
				Tr._(state),
				Tr._("EVENT.UNTIL"),
				GetDateTime(nextEventUnixtime)
			);
		} else if (phase == 2) {
			UnityUIHelper.SetText(Title, Tr._("EVENT.SIEGE_STANDOFF_PHASE"));
			UnityUIHelper.SetTextFormat(
				NextEvent,
				"{0} {1}",
				Tr._("EVENT.UNTIL"),
				GetDateTime(nextEventUnixtime)
			);
			Refresh();
		} else if (phase == 4) {
			UnityUIHelper.SetTextFormat(
				Title,
				"{0}{1}",
				Tr._("EVENT.SIEGE_PREPARATION"),
				Tr._(title)
			);
			UnityUIHelper.SetTextFormat(
				NextEvent,
				"{0} {1}\n{2} {3}",
				Tr._("EVENT.SELECT_TIME_UNTIL"),
				GetDateTime(nextEventUnixtime),
				Tr._("EVENT.DEFAULT_START_AT"),
				GetDateTime(nextCloseUnixtime)
			);
		} else if (phase == 5) {
			UnityUIHelper.SetText(Title, Tr._("EVENT.SIEGE_PREPARATION"));
			UnityUIHelper.SetTextFormat(
				NextEvent,
				"{0} {1}",
				Tr._("EVENT.START_AT"),
				GetDateTime(nextEventUnixtime)
			);
		} else if (phase == 6) {
			UnityUIHelper.SetText(Title, Tr._(title));
			UnityUIHelper.SetTextFormat(AttackerText, attackerScore.ToString());
			UnityUIHelper.SetTextFormat(OwnerText, ownerScore.ToString());
			UnityUIHelper.SetText(NextEvent, Tr._("EVENT.FIRST_REACH_ZERO_LOSES"));
		}
		// The countdown panel and the next-event panel show and hide in opposite phases: the
		// countdown only in phase 3, the next-event text in every other phase. The two score
		// panels are shown only in phase 6.
		TimePanel.SetActive(phase == 3);
		AttackerPanel.SetActive(phase == 6);
		OwnerPanel.SetActive(phase == 6);
		NextEventPanel.SetActive(!(phase == 3));
	}

	/// <summary>
	/// The parameter hides the field of the same name, so only the passed timestamp is formatted.
	/// </summary>
	public string GetDateTime(int nextEventUnixtime) {
		var tNow = TimeUtils.UnixTimeStampToDateTime(
			UKUnitySingletonManuallyCreated<GameTime>.Instance.ServerUnixTimestamp
		);
		var t = TimeUtils.UnixTimeStampToDateTime(nextEventUnixtime);
		// Counts calendar days between the two dates, not 24-hour spans. An event at 01:00
		// tomorrow is one day ahead even if it is only a few hours away.
		var dayChange = (int)(t.Date - tNow.Date).TotalDays;
		// For today or a past day, only the time of day is returned, for example "9:05". The hour
		// is not zero-padded.
		if (dayChange > 0) {
			var textDay = "";
			if (dayChange == 1) {
				textDay = Tr._("EVENT.TOMORROW");
			} else {
				// Two or more days ahead, the day is shown as the DayOfWeek enum name, which is
				// not translated, unlike the "tomorrow" label.
				textDay = t.DayOfWeek.ToString();
			}
			var textMonth = TimeUtils.FormatNiceMonthShort(t.Month);
			return string.Format(
				"{0}:{1:00}\n({2}, {3} {4})",
				t.Hour,
				t.Minute,
				textDay,
				textMonth,
				t.Day
			);
		}
		return string.Format("{0}:{1:00}", t.Hour, t.Minute);
	}
}
