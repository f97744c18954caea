/*
 * Drives UI sliders from numbers held by the parent UnityUIInfoHUD. Each InfoElement names a value
 * key and a max key, and RefreshText sets the slider to value divided by max. A refresh runs on
 * every OnInfoTextChanged message, and also every RefreshTime seconds when AutoRefresh is on.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UnityUIInfoSliderHUD : MonoBehaviour {
    public bool AutoRefresh = false;
    public float RefreshTime = 1.0f;
    public InfoElement[] InfoElements;
    UnityUIInfoHUD dataInfo;

    void Start() {
        OnRestart();
        if (AutoRefresh) {
            InvokeRepeating("RefreshText", RefreshTime, RefreshTime); //start invoking from the specified delay time // interval in seconds
        }
    }

    void OnRestart() {
        this.dataInfo = GetComponentInParent<UnityUIInfoHUD>();
    }

    void OnInfoTextChanged() {
        RefreshText();
    }

    void RefreshText() {
        // While the object is inactive in the hierarchy, no slider is touched.
        if (!gameObject.activeInHierarchy) {
            return;
        }

        foreach (InfoElement ie in InfoElements) {
            // An element with an empty value key is skipped, and its slider keeps its last value.
            if (!string.IsNullOrEmpty(ie.InfoFilledValue)) {
                float fillValue = dataInfo.GetDataFloat(ie.InfoFilledValue);
                float fillMax = dataInfo.GetDataFloat(ie.InfoFilledMax);
                // Example: a value of 30 with a max of 120 gives 0.25. A max of zero or below
                // fills the slider completely instead of dividing.
                if (fillMax > 0.0f) {
                    ie.InfoSlider.value = fillValue / fillMax;
                }
                else {
                    ie.InfoSlider.value = 1.0f;
                }
            }
        }        
    }

    [System.Serializable]
    public class InfoElement {
        public string Name;
        public Slider InfoSlider;
        public string InfoFilledValue;
        public string InfoFilledMax;
    }
}
