/*
 * Shows the translated text of the DataObject on the nearest UnityUIInfoHUD above this object, and
 * updates it only when the raw text changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UnityUIObjectHUD : MonoBehaviour {
    public TextMeshProUGUI Label;

    private UnityUIInfoHUD dataInfo;
    private string lastText;

    private void Start() {
        OnRestart();
        UKMessenger.AddListener<string>("translation.language", this.gameObject, (string lang) =>
        {
            OnRestart();
        });
        UnityUIHelper.SetText(Label, "");
    }

    private void OnRestart() {
        dataInfo = GetComponentInParent<UnityUIInfoHUD>();
        // Clearing the cached text makes the next Update translate again, which is how a language
        // change takes effect.
        lastText = null;
    }

    private void Update() {
        if (dataInfo != null) {
            if (lastText != dataInfo.DataObject.Text) {
                lastText = dataInfo.DataObject.Text;
                UnityUIHelper.SetText(Label, TalGameCommon.Utils.Tr.__(dataInfo.DataObject.Text));
            }
        }
    }
}
