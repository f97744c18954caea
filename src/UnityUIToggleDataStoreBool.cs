/*
 * Shows or hides two groups of objects from a data-store boolean: ToggleGameObjects follow the
 * value and ToggleGameObjectsNegated follow its opposite. Awake and any failed lookup hide the
 * first group and show the second. Timed refreshes are scheduled only when at least one group has
 * entries, while OnEnable refreshes either way.
 */
using Promises;
using TMPro;
using TalGameCommon.Data;
using TalGameCommon.Data.Scripting;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIToggleDataStoreBool : MonoBehaviour {

	public string Context;
	public string Name;
	public float AutoRefreshTimeout = 10.0f;
	[Tooltip("Visible if the bool is true")]
	public GameObject[] ToggleGameObjects;
	[Tooltip("Visible if the bool is false")]
	public GameObject[] ToggleGameObjectsNegated;

	void Awake(){
		HideAll();
	}

	void Start () {
		// && binds tighter than ||, so this condition means that either array is non-null and
		// non-empty.
		if(ToggleGameObjects != null && ToggleGameObjects.Length >= 1 || ToggleGameObjectsNegated != null && ToggleGameObjectsNegated.Length >= 1){
			Invoke("Refresh", 1.0f);
			if(AutoRefreshTimeout > 0.0f){
				InvokeRepeating("Refresh", AutoRefreshTimeout, AutoRefreshTimeout);
			}
		}
	}

	void OnEnable() {
		Refresh();
	}

	public void Refresh(){
		if(!gameObject.activeInHierarchy){
			return;
		}

		// Returns without a lookup while the data-store singleton is missing, which leaves the
		// current visibility unchanged.
		if(UKUnitySingletonManuallyCreated<DataServiceDataStore>.Instance == null){
			return;
		}

		UKUnitySingletonManuallyCreated<DataServiceDataStore>.Instance.GetValue(this.Context, this.Name)
			.Done(v => {
				SetAll(v.AsBoolean());
			}).Fail( () => {
				SetAll(false);
			});
	}

	void ShowAll(){ 
		SetAll(true);
	}

	void HideAll(){ 
		SetAll(false);
	}

	/// <summary>
	/// Sets both groups in one pass so they always show opposite states; a null array is skipped.
	/// </summary>
	void SetAll(bool visible){ 
		if(ToggleGameObjects != null) {
			foreach(var a in ToggleGameObjects) {
				a.SetActive(visible);
			}
		}
		if(ToggleGameObjectsNegated != null) {
			foreach(var a in ToggleGameObjectsNegated) {
				a.SetActive(!visible);
			}
		}
	}
}
