/*
 * Displays a contested resource site in the HUD. Start caches the parent UnityUIInfoHUD and runs
 * Refresh every second. OnInfoTextChanged reads phase, title, score, score limit, attacker, owner
 * and two timestamps, then fills the texts and sets panel visibility. Phase 0 is the active state:
 * it shows a countdown, a progress bar and the attacker. Phase 1 shows when the site becomes
 * attackable. Refresh depends on the close time and duration limit stored by OnInfoTextChanged,
 * and it only draws in phase 0.
 */
using TalGameCommon.Utils;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIResourceHUD : MonoBehaviour
{
	public Text Title;
	public GameObject TimePanel;
	public Image TimeImage;
	public RectTransform TimeRect;
	public Text TimeText;
	public GameObject ProgressPanel;
	public Image ProgressImage;
	public RectTransform ProgressRect;
	public Text ProgressText;
	public GameObject OwnerPanel;
	public Text Owner;
	public GameObject AttackerPanel;
	public Text Attacker;
	public Text NextEvent;
	public Color TimeColor;
	public Color TimeColorCritical;
	public Color ProgressColor;
	public Color ProgressColorCritical;
	
	private UnityUIInfoHUD dataInfo;
	private int phase;
	private string title;
	private float duration;
	private float durationLimit;
	private float score;
	private float scoreLimit;
	private string attacker;
	private string owner;
	private int nextCloseUnixtime;
	/// <summary>
	/// Unix time at which the site becomes attackable, read from the "nextEvent" key.
	/// </summary>
	private int nextEventUnixtime;
	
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
        // Skips updates while the object is inactive, because InvokeRepeating keeps calling this
        // method.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        int timeremaining = nextCloseUnixtime - UKUnitySingletonManuallyCreated<GameTime>.Instance.ServerUnixTimestamp;
        if (phase == 0)
        {
			// The bar width is left alone when no positive limit is known.
			if (durationLimit > 0)
			{
            	// The bar is capped at 126 units. For example, 300 seconds left with a limit of
            	// 1200 gives a width of 31.5.
            	UnityUIHelper.SetSizeDelta(TimeRect, new Vector2(Mathf.Min(1f, timeremaining / durationLimit) * 126f, -2), 0.1f);
			}
            // For example, 59 seconds left shows as "0:59".
            UnityUIHelper.SetTextFormat(TimeText, "{0}:{1:00}", Mathf.Floor(timeremaining/60), Mathf.Floor(timeremaining%60));
            // The critical colour is used below 300 seconds.
            UnityUIHelper.SetColor(TimeImage, timeremaining < 300 ? TimeColorCritical : TimeColor, 0.1f);
        }
    }
    
    private void OnInfoTextChanged()
    {
    	phase = dataInfo.GetDataInteger("phase");
        title = dataInfo.GetDataString("title");
        durationLimit = dataInfo.GetDataFloat("durationLimit");
        score = dataInfo.GetDataFloat("score");
        scoreLimit = dataInfo.GetDataFloat("scoreLimit");
        attacker = dataInfo.GetDataString("attacker");
        owner = dataInfo.GetDataString("owner");
        nextCloseUnixtime = dataInfo.GetDataInteger("closeTime");
        nextEventUnixtime = dataInfo.GetDataInteger("nextEvent");
        
        // Both dates are built up front but are only used in the phase 1 branch.
        DateTime timenow = TimeUtils.UnixTimeStampToDateTime(UKUnitySingletonManuallyCreated<GameTime>.Instance.ServerUnixTimestamp);
        DateTime nexteventtime = TimeUtils.UnixTimeStampToDateTime(nextEventUnixtime);
        
        UnityUIHelper.SetText(Title, Tr._(title));
        UnityUIHelper.SetText(Owner, Tr.__(owner));
        
        if (phase == 0)
        {
			Refresh();
			if (scoreLimit > 0)
			{
            	// There is no cap here, so the width is 126 times the score ratio. For example, 30
            	// of 120 gives 31.5.
            	UnityUIHelper.SetSizeDelta(ProgressRect, new Vector2(score / scoreLimit * 126, -2), 0.1f);
			}
            UnityUIHelper.SetTextFormat(ProgressText, "{0} / {1}", score, scoreLimit);
            // The normal colour shows while the owner is also the one scoring, and the critical
            // colour shows otherwise.
            UnityUIHelper.SetColor(ProgressImage, attacker == owner ? ProgressColor : ProgressColorCritical, 0.1f);
        // The attacker name is shown as received, without Tr.
        UnityUIHelper.SetText(Attacker, attacker);
        } else if (phase == 1)
        {
		// Compares day-of-year numbers only. Zero or less takes the time-only branch below.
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
                    dayname = nexteventtime.DayOfWeek.ToString();
                }
                string monthname = TimeUtils.FormatNiceMonthShort(nexteventtime.Month);
				// For an event the next day at 18:30, this gives the label, "18:30", and then the
				// translated "tomorrow" with the short month and day.
				UnityUIHelper.SetTextFormat(NextEvent, "{0}\n{1}:{2:00}\n({3}, {4} {5})", Tr._("EVENT.ATTACKABLE_AT"), nexteventtime.Hour, nexteventtime.Minute, dayname, monthname, nexteventtime.Day);
            }
            else
            {
			    UnityUIHelper.SetTextFormat(NextEvent, "{0}\n{1}:{2:00}", Tr._("EVENT.ATTACKABLE_AT"), nexteventtime.Hour, nexteventtime.Minute);
            }
		}
	    TimePanel.SetActive(phase == 0);
	    // The progress bar is hidden when nothing is scored yet or the score has reached its
	    // limit.
	    ProgressPanel.SetActive(phase == 0 && score != 0 && score != scoreLimit);
	    OwnerPanel.SetActive(owner != "");
	    // The attacker panel appears only when an attacker is set and differs from the owner.
	    AttackerPanel.SetActive(phase == 0 && attacker != owner && attacker != "");
	    NextEvent.gameObject.SetActive(phase == 1);
    }
}
