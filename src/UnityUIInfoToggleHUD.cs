/*
 * Shows or hides GameObjects based on conditions over data from the parent UnityUIInfoHUD. For
 * each InfoElement, the conditions are ANDed together. A condition that holds continues the loop,
 * and the first one that fails sets the result to false and stops. Each condition compares a named
 * field either with a literal in Value or, when CompareFields is set, with a second field whose
 * name is in Value. The comparison is made by the chosen type. Nothing is evaluated until an
 * OnInfoTextChanged message arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UnityUIInfoToggleHUD : MonoBehaviour {
    public InfoElement[] InfoElements;
    UnityUIInfoHUD dataInfo;

    public enum InfoType {
        Bool,
        Integer,
        Float,
        String,
    }

    public enum InfoCondition {
        Equal,
        Not,
        Less,
        Greater
    }

    void Start() {
        OnRestart();
    }

    void OnRestart() {
        this.dataInfo = GetComponentInParent<UnityUIInfoHUD>();
    }

    void OnInfoTextChanged() {
        foreach (InfoElement ie in InfoElements) {
            // Starting at true means an element with no conditions is shown.
            bool result = true;

            foreach (InfoData info in ie.Conditions) {
                if (info.Type == InfoType.Bool) {
                    bool boolVal = dataInfo.GetDataBool(info.DataName);
                    bool boolValTarget;

                    if (info.CompareFields == true) {
                        boolValTarget = dataInfo.GetDataBool(info.Value);
                    }
                    else {
                        // A literal bool target is true only for exactly "1". Any other text,
                        // including "true", counts as false.
                        boolValTarget = info.Value == "1" ? true : false;
                    }

                    // Bool supports only Equal and Not. Less or Greater falls through to the
                    // failure below.
                    if (info.Condition == InfoCondition.Equal && boolVal == boolValTarget) {
                        continue;
                    }
                    if (info.Condition == InfoCondition.Not && boolVal != boolValTarget) {
                        continue;
                    }
                }
                else if (info.Type == InfoType.Integer) {
                    int valInt = dataInfo.GetDataInteger(info.DataName);
                    int valIntTarget;

                    if (info.CompareFields == true) {
                        valIntTarget = dataInfo.GetDataInteger(info.Value);
                    }
                    else {
                        // If parsing fails, TryParse leaves the target at 0, so the comparison
                        // runs against 0.
                        int.TryParse(info.Value, out valIntTarget);
                    }

                    if (info.Condition == InfoCondition.Equal && valInt == valIntTarget) {
                        continue;
                    }
                    if (info.Condition == InfoCondition.Not && valInt != valIntTarget) {
                        continue;
                    }
                    // Example: a field of 3 with a literal "5" under Less holds, so this condition
                    // passes.
                    if (info.Condition == InfoCondition.Less && valInt < valIntTarget) {
                        continue;
                    }
                    if (info.Condition == InfoCondition.Greater && valInt > valIntTarget) {
                        continue;
                    }
                }
                else if (info.Type == InfoType.Float) {
                    float valFloat = dataInfo.GetDataFloat(info.DataName);
                    float valFloatTarget;

                    if (info.CompareFields == true) {
                        valFloatTarget = dataInfo.GetDataFloat(info.Value);
                    }
                    else {
                        // An unparsable literal gives a target of 0.
                        float.TryParse(info.Value, out valFloatTarget);
                    }

                    // Float equality is exact, with no tolerance.
                    if (info.Condition == InfoCondition.Equal && valFloat == valFloatTarget) {
                        continue;
                    }
                    if (info.Condition == InfoCondition.Not && valFloat != valFloatTarget) {
                        continue;
                    }
                    if (info.Condition == InfoCondition.Less && valFloat < valFloatTarget) {
                        continue;
                    }
                    if (info.Condition == InfoCondition.Greater && valFloat > valFloatTarget) {
                        continue;
                    }
                }
                else if (info.Type == InfoType.String) {
                    string valString = dataInfo.GetDataString(info.DataName);
                    string valStringTarget;

                    if (info.CompareFields == true) {
                        valStringTarget = dataInfo.GetDataString(info.Value);
                    }
                    else {
                        valStringTarget = info.Value;
                    }

                    // String == is an ordinal, case-sensitive comparison. Only Equal and Not are
                    // handled.
                    if (info.Condition == InfoCondition.Equal && valString == valStringTarget) {
                        continue;
                    }
                    if (info.Condition == InfoCondition.Not && valString != valStringTarget) {
                        continue;
                    }
                }
                
                // Reached when the comparison failed, or when the condition isn't supported for
                // this type.
                result = false;
                break;
            }

            // Runs on every call, so an object can be shown as well as hidden.
            ie.InfoGameObject.SetActive(result);
        }
    }

    [System.Serializable]
    public class InfoData {
        public string DataName;
        public InfoType Type;
        public InfoCondition Condition;
        public bool CompareFields;
        public string Value;
    }

    [System.Serializable]
    public class InfoElement {
        public string Name;
        public GameObject InfoGameObject;
        public InfoData[] Conditions;
    }
}
