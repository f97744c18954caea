/*
 * Compares two data-store values from the same Context as floats and shows TextSmaller, TextEqual
 * or TextGreater with both values filled in. TextEmpty is shown when either lookup fails. The
 * second lookup starts only after the first succeeds, so the comparison sees both values. Refresh
 * timing is the same as in the other data-store text components.
 */
using TMPro;
using Promises;
using System;
using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Utils;

public class UnityUITextDataStoreCompare : MonoBehaviour {

	public TextMeshProUGUI Text;
	public string Context;
	public string Value1;
	public string Value2;
	public string TextSmaller;
	public string TextEqual;
	public string TextGreater;
	public string TextEmpty;
	public float AutoRefreshTimeout = 10.0f;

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

	void OnEnable() {
		Refresh();
	}

	/// <summary>
	/// Translates the template with Tr.__ and then substitutes #0# and #1#; for example, "#0# /
	/// #1#" with 3 and 5 gives "3 / 5". The empty defaults remove the placeholders when this is
	/// called for TextEmpty.
	/// </summary>
	void RefreshString(string textTemplate, string value1 = "", string value2 = ""){
		UnityUIHelper.SetText(Text, Tr.__(textTemplate).Replace("#0#", value1).Replace("#1#", value2));
	}
		
	public void Refresh(){
		if(!gameObject.activeInHierarchy){
			return;
		}

		UKUnitySingletonManuallyCreated<DataServiceDataStore>.Instance.GetValue(this.Context, this.Value1)
			.Done(v => {
				UKUnitySingletonManuallyCreated<DataServiceDataStore>.Instance.GetValue(this.Context, this.Value2)
					.Done(v2 => {
						// Values are compared by AsFloat but displayed by AsString; for example, 3
						// against 5 picks TextSmaller. Anything neither smaller nor greater falls
						// through to TextEqual.
						if(v.AsFloat() < v2.AsFloat()){
							RefreshString(TextSmaller, v.AsString(), v2.AsString());
						}else if(v.AsFloat() > v2.AsFloat()){
							RefreshString(TextGreater, v.AsString(), v2.AsString());
						}else{
							RefreshString(TextEqual, v.AsString(), v2.AsString());
						}
					}).Fail( () => {
						RefreshString(TextEmpty);
					});
			}).Fail( () => {
				RefreshString(TextEmpty);
			});

	}
}
