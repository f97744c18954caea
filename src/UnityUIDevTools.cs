/*
 * Developer panel that the devtools button opens when dev features are enabled. It lists a
 * checkbox for each dev toggle on the left and a button for each command on the right. Enabling
 * the component and devtools change events set a dirty flag, and the next Update that finds a
 * devtools instance rebuilds both columns.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIDevTools : MonoBehaviour {

	public RectTransform Panel;
	public RectTransform PanelLeft;
	public RectTransform PanelRight;
	public RectTransform LayoutToggle;
	public RectTransform LayoutCommand;

	private bool dirty;

	void OnEnable(){
		// The panel starts hidden every time the component is enabled.
		Panel.gameObject.SetActive(false);
		InputManager.EvOnButtonDown += InputManager_EvOnButtonDown;
		DevTools.EvOnChange += Instance_EvOnChange;
		dirty = true;
	}

	void OnDisable(){
		InputManager.EvOnButtonDown -= InputManager_EvOnButtonDown;
		DevTools.EvOnChange -= Instance_EvOnChange;
	}

	private void Instance_EvOnChange () {
		dirty = true;
	}

	void Refresh(){
		// Destroy takes effect only at the end of the frame, so childCount stays fixed and the
		// loop reaches every old row.
		for (int i = 0; i < PanelLeft.childCount; i++)
			Object.Destroy(PanelLeft.GetChild(i).gameObject);
		for (int i = 0; i < PanelRight.childCount; i++)
			Object.Destroy(PanelRight.GetChild(i).gameObject);
		
		var devTools = UKUnitySingletonManuallyCreated<DevTools>.Instance;
		if(devTools == null)
			return;

		if(devTools.Toggles != null){
			foreach(var entry in devTools.Toggles){
				var bound_entry = entry;
				var f = Object.Instantiate(LayoutToggle);
				f.gameObject.SetActive(true);
				var t = f.GetComponentInChildren<Toggle>();
				t.isOn = bound_entry.State;
				t.onValueChanged.AddListener( (v) => {
					devTools.SetToggleState(bound_entry.Name, v);
				});
				f.GetComponentInChildren<Text>().text = bound_entry.Name;
				f.SetParent(PanelLeft);
			}
		}

		if(devTools.Commands != null){
			foreach(var entry in devTools.Commands){
				var bound_entry = entry;
				var f = Object.Instantiate(LayoutCommand);
				f.gameObject.SetActive(true);
				var b = f.GetComponentInChildren<Button>();
				b.onClick.AddListener( () => {
					devTools.ExecuteCommand(bound_entry.Name);
				});
				f.GetComponentInChildren<Text>().text = bound_entry.Name;
				f.SetParent(PanelRight);
			}
		}
	}

	void InputManager_EvOnButtonDown (InputManager.Button button) {
		// Presses are ignored while keys are being rebound, so choosing the devtools key as a new
		// binding does not toggle the panel.
		if (InputMode.Instance != null && InputMode.Instance.IsRebindingKeys)
			return;

		if(button == InputManager.Button.TOGGLE_DEVTOOLS && NewSession.IsDevStuffEnabled())
			Toggle ();
	}

	void Toggle(){
		Panel.gameObject.SetActive(!Panel.gameObject.activeSelf);
	}

	void Update(){
		if(dirty && DevTools.Instance != null){
			dirty = false;
			Refresh();
		}
	}
}
