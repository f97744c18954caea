/*
 * Enables the Submit button only when the form is complete. Every listed input field must be
 * non-empty, every toggle group must have a toggle on, and at least one checkbox must be on. Start
 * checks once and then re-checks whenever any watched field or toggle changes value.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TalGameCommon.Utils;

public class UnityUIInputValidation : MonoBehaviour {
    public InputField[] ValidInputs;
    public ToggleGroup[] ValidToggles;
    public Toggle[] ValidCheckbox;
    public Button Submit;

    void Start() {
        CheckInputFields();
        foreach (InputField field in ValidInputs) {
            field.onValueChanged.AddListener(delegate {
                CheckInputFields();
            });
        }
        foreach (ToggleGroup group in ValidToggles) {
            // The toggles are collected from the group's children once at Start. A toggle added
            // later isn't watched.
            foreach (Toggle toggle in group.GetComponentsInChildren<Toggle>()) {
                toggle.onValueChanged.AddListener(delegate {
                    CheckInputFields();
                });
            }
        }
        foreach (Toggle toggle in ValidCheckbox) {
            toggle.onValueChanged.AddListener(delegate {
                CheckInputFields();
            });
        }
    }

    public void CheckInputFields() {
        // An empty array counts as satisfied for its category.
        bool valid = ValidInputs.Length == 0;
        bool validToggle = ValidToggles.Length == 0;
        bool validCheckbox = ValidCheckbox.Length == 0;

        foreach (InputField field in ValidInputs) {
            if (string.IsNullOrEmpty(field.text)) {
                valid = false;
                break;
            }
            // valid ends true only if the loop reaches the last field without breaking on an empty
            // one.
            valid = true;
        }

        foreach (ToggleGroup group in ValidToggles) {
            if (!group.AnyTogglesOn()) {
                validToggle = false;
                break;
            }
            validToggle = true;
        }

        // Checkboxes use OR, unlike the other two categories: a single checked box is enough.
        foreach (Toggle toggle in ValidCheckbox) {
            if (toggle.isOn) {
                validCheckbox = true;
                break;
            }
        }

        Submit.interactable = valid && validToggle && validCheckbox;
    }
}
