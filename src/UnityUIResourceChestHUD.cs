/*
 * Displays a chest's state in the HUD using values read from the parent UnityUIInfoHUD. Start
 * caches that parent and calls Refresh once a second. OnInfoTextChanged copies phase, title, clan,
 * event time, close time and duration limit into fields, then sets which panels are visible. Phase
 * 1 shows when the next event opens. Phase 2 shows a countdown bar and text, which Refresh keeps
 * updating from the server clock. Until OnInfoTextChanged runs, the fields stay at their defaults
 * and Refresh draws nothing, because phase is 0.
 */
using TalGameCommon.Utils;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIResourceChestHUD : MonoBehaviour
{
	public Text Title;
	public GameObject TimePanel;
	public Image TimeImage;
	public RectTransform TimeRect;
	public Text TimeText;
	public GameObject ClanPanel;
	public Text ClanText;
	public GameObject NextEventPanel;
	public Text NextEvent;
	public Color TimeColor;
	public Color TimeColorCritical;
	
	private UnityUIInfoHUD dataInfo;
	private int phase;
	private string title;
	private string clan;
	private int nextEventUnixtime;
	/// <summary>
	/// Server Unix time in seconds; Refresh subtracts the current server timestamp from it to get
	/// the remaining seconds.
	/// </summary>
	private int nextCloseUnixtime;
	private float duration;
	private float durationLimit;
	
    void Start()
    {
        this.OnRestart();
        InvokeRepeating("Refresh", 1, 1);
    }
    
    private void OnRestart()
    {
    	dataInfo = GetComponentInParent<UnityUIInfoHUD>();
        Refresh();
    }
    
    private void Refresh()
    {
        // The repeating invoke keeps firing while the object is inactive, so this check skips work
        // that nobody can see.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        // Whole seconds left. For example, 125 seconds left gives the text "2:05".
        int timeremaining = nextCloseUnixtime - UKUnitySingletonManuallyCreated<GameTime>.Instance.ServerUnixTimestamp;
        if (phase == 2)
        {
            // The bar is 126 units wide at full length, and Min caps it there when more time is
            // left than durationLimit. For example, 150 seconds left with a limit of 600 gives a
            // width of 31.5.
            UnityUIHelper.SetSizeDelta(TimeRect, new Vector2(Mathf.Min(1f, timeremaining / durationLimit) * 126f, -2), 0.1f);
            UnityUIHelper.SetTextFormat(TimeText, "{0}:{1:00}", Mathf.Floor(timeremaining/60), Mathf.Floor(timeremaining%60));
            // The colour switches to the critical one when under 300 seconds are left.
            UnityUIHelper.SetColor(TimeImage, timeremaining < 300 ? TimeColorCritical : TimeColor, 0.1f);
        }
    }
    
    private void OnInfoTextChanged()
    {
    	phase = dataInfo.GetDataInteger("phase");
        title = dataInfo.GetDataString("title");
        clan = dataInfo.GetDataString("clan");
        nextEventUnixtime = dataInfo.GetDataInteger("eventTime");
        nextCloseUnixtime = dataInfo.GetDataInteger("closeTime");
        durationLimit = dataInfo.GetDataFloat("durationLimit");
        
        UnityUIHelper.SetText(Title, Tr._(title));
        UnityUIHelper.SetText(ClanText, Tr.__(clan));
        
        if (phase == 1)
        {
        	UnityUIHelper.SetText(Title, Tr._(title));
        	// Prefixes the localized label to the time built by GetDateTime.
        	UnityUIHelper.SetTextFormat(NextEvent, "{0} {1}", Tr._("EVENT.OPENS_AT"), GetDateTime());
        } else if (phase == 2)
        {
        	UnityUIHelper.SetText(Title, Tr._(title));
        	// Draws the countdown at once instead of waiting up to a second for the next scheduled
        	// Refresh.
        	Refresh();
        }
	    TimePanel.SetActive(phase == 2);
	    // Hides the clan panel when the clan string is empty.
	    ClanPanel.SetActive(clan != "");
	    NextEventPanel.SetActive(phase == 1);
	}
		
	public string GetDateTime()
    {
		DateTime timenow = TimeUtils.UnixTimeStampToDateTime(UKUnitySingletonManuallyCreated<GameTime>.Instance.ServerUnixTimestamp);
		DateTime nexteventtime = TimeUtils.UnixTimeStampToDateTime(nextEventUnixtime);
        // Compares only the day-of-year numbers of the two dates. A result of zero or less gives
        // just hour and minute.
        int daydiff = nexteventtime.DayOfYear - timenow.DayOfYear;
        if(daydiff > 0)
        {
            string dayname = "";
            if (daydiff == 1)
            {
                dayname = Tr._("EVENT.TOMORROW");
            }
            else
            {
                // Uses the enum's name, such as "Friday", without localization.
                dayname = nexteventtime.DayOfWeek.ToString();
            }
            string monthname = TimeUtils.FormatNiceMonthShort(nexteventtime.Month);
            // For an event two days ahead at 9:05, this produces "9:05" on the first line and the
            // weekday, short month and day of month in brackets on the second.
            return string.Format("{0}:{1:00}\n({2}, {3} {4})", nexteventtime.Hour, nexteventtime.Minute, dayname, monthname, nexteventtime.Day);
        } else
        {
			return string.Format("{0}:{1:00}", nexteventtime.Hour, nexteventtime.Minute);
		}
    }
}
