/*
 * Keeps an on/off state in step with a stored config bool. Start reads ConfigName, with
 * IsActiveFallback as the default, and applies it; Toggle flips the state and writes it back. The
 * state goes to a sibling Toggle control when there is one, otherwise to ToggleObject's active
 * flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UnityUIToggleConfig : MonoBehaviour
{

	public GameObject ToggleObject;
	public bool IsActiveFallback = true;
	public string ConfigName;

	bool isActive = true;
	Toggle UIToggle;

	// Use this for initialization
	void Start ()
	{
		if (ToggleObject) {
			UIToggle = this.GetComponent<Toggle> ();
			var value = UKUnitySingletonManuallyCreated<UnityUIConfigManager>.Instance.GetCustomBool (ConfigName, IsActiveFallback);
			SetActive(value);
		}
	}

	public void Toggle ()
	{
		SetActive (!isActive);
		UKUnitySingletonManuallyCreated<UnityUIConfigManager>.Instance.SetCustomBool (ConfigName, isActive);
	}
		
	public void SetActive(bool active){
		// Does nothing when already in the requested state; because isActive starts true, a stored
		// true at Start changes nothing.
		if (isActive != active) {
			if (UIToggle) {
				UIToggle.isOn = active;
			} else if (ToggleObject) {
				ToggleObject.SetActive (active);
			}
			isActive = active;
		}
	}
}
