/*
 * Fills a text template with several data-store values; each Variables entry names a Needle
 * placeholder and the Context and Name to look up. Refresh starts one lookup per entry. Every
 * lookup that completes, whether it succeeds or fails, rebuilds the whole string from the stored
 * template. Each needle gets its last known value, or the entry's Failed text if nothing has
 * arrived yet.
 */
using UnityEngine;
using System.Collections.Generic;
using PrilaRia;
using System;
using TMPro;
using TalGameCommon.Utils;
using TalGameCommon.Data.Scripting;

public class UnityUITextDataStoreMany : MonoBehaviour {

	public TextMeshProUGUI Text;
	public string TextTemplate = "";
	public float AutoRefreshTimeout = 10.0f;
	string haystack;
	/// <summary>
	/// Last known text per needle; it survives across refreshes, so a later failed lookup replaces
	/// a good value with Failed.
	/// </summary>
	Dictionary<string, string> needleLastValueMap = new Dictionary<string, string>();
	[Serializable]
	public struct Entry{
		public string Needle;
		public string Context;
		public string Name;
		public string Failed;
	}
	public List<Entry> Variables;

	void Awake(){
		// An empty TextTemplate falls back to the text already in the label. The template is
		// translated only here, so changing TextTemplate after Awake has no visible effect.
		if(string.IsNullOrEmpty(TextTemplate) && Text != null){
			TextTemplate = Text.text;
		}
		haystack = Tr._(TextTemplate);

		UnityUIHelper.SetText(Text, Tr._("loading..."));
	}

	// Use this for initialization
	void Start () {
		Refresh();
		if(AutoRefreshTimeout > 0.0f){
			InvokeRepeating("Refresh", AutoRefreshTimeout, AutoRefreshTimeout);
		}
	}

	void OnEnable() {
		Refresh();
	}

	void RefreshString(){
		string replaced = haystack;
		foreach(var e in Variables) {
			string lastValue = null;
			// Replacements run in list order on the string built so far. An entry whose lookup has
			// not returned yet shows its Failed text.
			if(needleLastValueMap.TryGetValue(e.Needle, out lastValue)){			
				replaced = replaced.Replace(e.Needle, lastValue);
			}else{
				replaced = replaced.Replace(e.Needle, e.Failed);
			}
		}
		UnityUIHelper.SetText(Text, replaced);
	}

	void RefreshVariable(Entry e){
		UKUnitySingletonManuallyCreated<DataServiceDataStore>.Instance.GetValue(e.Context, e.Name)
			.Done(v => {
				// Successful values are displayed through AsInteger, so only the integer form of
				// the value ever appears.
				needleLastValueMap[e.Needle] = v.AsInteger().ToString();
				RefreshString();
			}).Fail( () => {
				needleLastValueMap[e.Needle] = e.Failed;
				RefreshString();
			});
	}

	public void Refresh(){
		if(!gameObject.activeInHierarchy){
			return;
		}

		foreach(var e in Variables) {
			RefreshVariable(e);
		}
	}

}
