/*
 * Shows one of three translated strings for a data-store boolean: TextTrue or TextFalse by the
 * value's AsBoolean result, or TextEmpty when the lookup fails. A loading text stays up from Awake
 * until the first result arrives.
 */
using TMPro;
using Promises;
using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Utils;

public class UnityUITextDataStoreBool : MonoBehaviour {

	public TextMeshProUGUI Text;
	public string Context;
	public string Name;
	public string TextTrue;
	public string TextFalse;
	public string TextEmpty;
	public float AutoRefreshTimeout = 10.0f;

	void Awake(){
		UnityUIHelper.SetText(Text, Tr._("loading..."));
	}

	// Use this for initialization
	void Start () {
		// The first timed refresh runs one second after Start, in addition to the immediate one
		// from OnEnable; whichever callback finishes last sets the text.
		Invoke("Refresh", 1.0f);
		if(AutoRefreshTimeout > 0.0f){
			InvokeRepeating("Refresh", AutoRefreshTimeout, AutoRefreshTimeout);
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
				if(v.AsBoolean()){
					UnityUIHelper.SetText(Text, Tr._(TextTrue));
				}else{
					UnityUIHelper.SetText(Text, Tr._(TextFalse));
				}
			}).Fail( () => {
				UnityUIHelper.SetText(Text, Tr._(TextEmpty));
			});
	}
}
