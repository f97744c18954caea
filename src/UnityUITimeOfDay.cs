/*
 * Shows the local wall-clock time as hours and minutes in a label, refreshing every second once a
 * label has been found.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using TalGameCommon.Utils;

public class UnityUITimeOfDay : MonoBehaviour {

	public TextMeshProUGUI Label;
	/// <summary>
	/// The format is translated before use; {0} gets the two-digit 24-hour hour and {1} the
	/// two-digit minute, e.g. "09:05".
	/// </summary>
	public string Format = "{0}:{1}";

	// Use this for initialization
	public void Start () {
		// Falls back to the first child label; if there is none, no repeating refresh is
		// scheduled.
		if (Label == null) {
			Label = this.GetComponentInChildren<TextMeshProUGUI>();
		}

		if (Label) {
			InvokeRepeating("Refresh", 1.0f, 1.0f);
		}
	}

	void OnEnable(){
		Refresh();
	}

	void Refresh(){
		if(!gameObject.activeInHierarchy){
			return;
		}

		DateTime now = DateTime.Now;
		UnityUIHelper.SetText(Label, String.Format(Tr._(Format), now.Hour.ToString("00"), now.Minute.ToString("00")));
	}
}
