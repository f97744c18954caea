/*
 * Shows a live countdown to a target time read from the data store. Refresh stores that target as
 * whole seconds, and Update subtracts the game's extrapolated local time every frame, then formats
 * the remainder with translated unit names between Prefix and Suffix. Until a value arrives,
 * futureTime stays -1 and Update does nothing, so the loading text remains. A failed lookup clears
 * the text but keeps any earlier target.
 */
using TalGameCommon.Utils;
using TMPro;
using Promises;
using UnityEngine;
using UnityEngine.UI;

public class UnityUITextDataStoreCountdown : MonoBehaviour {

	public TextMeshProUGUI Text;
	public string Context;
	public string Name;
	public string Prefix;
	public string Suffix;
	public string NameDay = "d";
	public string NameHour = "h";
	public string NameMinute = "m";
	public string NameSecond = "s";
	public float AutoRefreshTimeout = 10.0f;

	string countdownTimer = "";
	int futureTime = -1;
	int secondsTotal;
	int seconds;
	int minutes;
	int hours;
	int days;

	void Awake(){
		UnityUIHelper.SetText(Text, Tr._("loading..."));
	}

	// Use this for initialization
	void Start () {
		Invoke("Refresh", 1.0f);
		if(AutoRefreshTimeout > 0.0f){
			InvokeRepeating("Refresh", AutoRefreshTimeout, AutoRefreshTimeout);
		}
	}

	void Update(){
		if(futureTime >= 0){
			// The game time is truncated to whole seconds; a target already in the past gives a
			// negative total.
			secondsTotal = futureTime - (int)UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.GameTimeLocalExtrapolated;

			// Splits the total into units; for example, 93784 seconds gives 4 seconds, 3 minutes,
			// 2 hours and 1 day.
			seconds = secondsTotal % 60;
			minutes = (secondsTotal / 60) % 60;
			hours = (secondsTotal / 60 / 60) % 24;
			days = (secondsTotal / 60 / 60 / 24);

			// Only the largest units are shown, so with days present the seconds are dropped, e.g.
			// "1d 2h 3m". A zero or negative total leaves no positive unit and falls through to
			// the n/a text.
			if(days > 0){
				countdownTimer = string.Format("{0}{1} {2}{3} {4}{5}",
					days, Tr._(NameDay),
					hours, Tr._(NameHour),
					minutes, Tr._(NameMinute)
				);
			}else if(hours > 0){
				countdownTimer = string.Format("{0}{1} {2}{3}",
					hours, Tr._(NameHour),
					minutes, Tr._(NameMinute)
				);
			}else if(minutes > 0){
				countdownTimer = string.Format("{0}{1} {2}{3}",
					minutes, Tr._(NameMinute),
					seconds, Tr._(NameSecond)
				);
			}else if(seconds > 0){
				countdownTimer = string.Format("{0}{1}",
					seconds, Tr._(NameSecond)
				);
			}else{
				countdownTimer = Tr._("n/a");
			}

			UnityUIHelper.SetTextFormat(Text, "{0}{1}{2}", Prefix, countdownTimer, Suffix);
		}
	}

	void OnEnable() {
		Refresh();
	}

	public void Refresh(){
		if(!gameObject.activeInHierarchy){
			return;
		}

		UKUnitySingletonManuallyCreated<DataServiceDataStore>.Instance.GetValue(this.Context, this.Name)
			.Done(v => {
				futureTime = v.AsInteger();
			}).Fail( () => {
				UnityUIHelper.SetText(Text, "");
			});
	}
}
