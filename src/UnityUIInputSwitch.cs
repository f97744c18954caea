/*
 * Cycles UI focus with the Tab key through the Selections array. OnEnable takes the current
 * EventSystem and selects FirstSelection. On Tab, Update finds the selected object in Selections
 * and moves to the next one, wrapping around. When nothing is selected, it moves to
 * FirstSelection. A selected object outside the array is reselected unchanged.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TalGameCommon.Utils;
public class UnityUIInputSwitch : MonoBehaviour {
    public GameObject FirstSelection;
    public GameObject[] Selections;
    
    EventSystem system;
    GameObject lastSelected;
	GameObject currentSelected;

    void OnEnable() {
        // The EventSystem is captured only on enable. If none exists then, Update does nothing
        // until the component is enabled again.
        system = EventSystem.current;

        if (system != null && FirstSelection != null) {
            currentSelected = FirstSelection;
            system.SetSelectedGameObject(currentSelected);
        }
    }

	void Update () {
        if (system == null) {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Tab)) {
            currentSelected = system.currentSelectedGameObject;

            if (currentSelected != null) {
                for (int i = 0; i < Selections.Length; ++i) {
                    if (currentSelected == Selections[i]) {
                        // Wraps around: with 3 entries, index 2 moves to (2 + 1) % 3 = 0.
                        currentSelected = Selections[(i + 1) % Selections.Length];
                        break;
                    }
                }
            }
            else {
                currentSelected = FirstSelection;
            }

            system.SetSelectedGameObject(currentSelected);
        }
    }
}
