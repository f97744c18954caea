/*
 * Shows one data-store value, looked up by Context and Name, in the sibling Text component. It
 * refreshes on enable, at Start, and then every AutoRefreshTimeout seconds; a failed lookup shows
 * the Failed string instead.
 */
using UnityEngine;
using PrilaRia;
using UnityEngine.UI;
using Promises;

[RequireComponent(typeof(Text))]
public class UnityUITextDataStore : MonoBehaviour {

	public string Context;
	public string Name;
	public string Failed = "";
	public float AutoRefreshTimeout = 10.0f;

	Text text;

	void Awake(){
		text = this.GetComponent<Text>();
	}

	// Use this for initialization
	void Start () {
		Refresh();
		if(AutoRefreshTimeout > 0.0f){
			// A timeout of zero or less disables the repeat; with the default 10, the first repeat
			// fires 10 seconds after Start and then every 10 seconds.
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
				UnityUIHelper.SetText(text, v.ToString());
			}).Fail( () => {
				UnityUIHelper.SetText(text, Failed);
			});
	}
}
