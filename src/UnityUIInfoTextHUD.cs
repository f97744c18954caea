/*
 * Fills TextMeshPro labels with formatted values from the parent UnityUIInfoHUD. Each InfoElement
 * has a format string and an ordered list of InfoData. RefreshText reads each named value,
 * converts it by its InfoType, and passes the results as format arguments {0}, {1} and so on.
 * Refreshes run on OnInfoTextChanged, and every RefreshTime seconds when AutoRefresh is on.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using PrilaRia;

public class UnityUIInfoTextHUD : MonoBehaviour {
    public bool AutoRefresh = false;
    public float RefreshTime = 1.0f;
    public InfoElement[] InfoElements;
    UnityUIInfoHUD dataInfo;

    /// <summary>
    /// Seconds, Minutes, Hours, Days and Time all treat the stored value as a number of seconds.
    /// </summary>
    public enum InfoType {
        Bool,
        Integer,
        Float,
        String,
        Seconds,
        Minutes,
        Hours,
        Days,
        Time,
        CountdownUnixtime,
        CountdownGametime,
    }

    void Start() {
        OnRestart();
        if(AutoRefresh)    {
            InvokeRepeating("RefreshText", RefreshTime, RefreshTime); //start invoking from the specified delay time // interval in seconds
        }
    }

    void OnRestart() {
        this.dataInfo = GetComponentInParent<UnityUIInfoHUD>();
    }

    void OnInfoTextChanged() {
        RefreshText();
    }

    public void RefreshText() {
        if (!gameObject.activeInHierarchy) {
            return;
        }

        foreach (InfoElement ie in InfoElements) {
            // A fresh list per element makes each element's format arguments start at {0}.
            List<object> textVariables = new List<object>();
        
            foreach (InfoData info in ie.InfoDataList) {
                if (info.Type == InfoType.Bool) {
                    textVariables.Add( dataInfo.GetDataBool(info.DataName));
                }
                else if (info.Type == InfoType.Integer) {
                    textVariables.Add(dataInfo.GetDataInteger(info.DataName));
                }
                else if (info.Type == InfoType.Float) {
                    textVariables.Add(dataInfo.GetDataFloat(info.DataName));
                }
                else if (info.Type == InfoType.String) {
                    // String values are passed through Tr() before formatting.
                    textVariables.Add(dataInfo.GetDataString(info.DataName).Tr());
                }
                else if (info.Type == InfoType.Seconds) {
                    // Seconds is the remainder within the current minute: 3725 gives 5.
                    textVariables.Add(Mathf.FloorToInt(dataInfo.GetDataFloat(info.DataName) % 60.0f));
                }
                else if (info.Type == InfoType.Minutes) {
                    // Minutes is a total, not a remainder: 3725 / 60 = 62.08, which floors to 62.
                    textVariables.Add(Mathf.FloorToInt(dataInfo.GetDataFloat(info.DataName) / 60.0f));
                }
                else if (info.Type == InfoType.Hours) {
                    // Hours is a total: 3725 seconds floors to 1.
                    textVariables.Add(Mathf.FloorToInt(dataInfo.GetDataFloat(info.DataName) / 60.0f / 60.0f));
                }
                else if (info.Type == InfoType.Days) {
                    // Days is a total: 90000 / 86400 = 1.04, which floors to 1.
                    textVariables.Add(Mathf.FloorToInt(dataInfo.GetDataFloat(info.DataName) / 60.0f / 60.0f / 24.0f));
                }
                else if (info.Type == InfoType.Time) {
                    textVariables.Add(TimeUtils.FormatNice(Mathf.FloorToInt(dataInfo.GetDataFloat(info.DataName))));
                }
                else if (info.Type == InfoType.CountdownUnixtime) {
                    // Subtracts the server's current unix timestamp from the stored integer. A
                    // positive difference means the stored time is still ahead.
                    textVariables.Add(TimeUtils.FormatCountdownNice(dataInfo.GetDataInteger(info.DataName) - GameTime.Instance.ServerUnixTimestamp));
                }
                else if (info.Type == InfoType.CountdownGametime) {
                    // Both sides become int before subtracting. The stored value is floored, and
                    // the game time is truncated by the cast.
                    textVariables.Add(TimeUtils.FormatCountdownNice(Mathf.FloorToInt(dataInfo.GetDataFloat(info.DataName)) - (int)(Game.Instance.GameTimeLocalExtrapolated)));
                }
            }
            // The argument order follows InfoDataList, so it must match the placeholders in
            // InfoFormat.
            UnityUIHelper.SetTextFormat(ie.InfoText, ie.InfoFormat, textVariables.ToArray());
        }
    }

    [System.Serializable]
    public class InfoData {
        public string DataName;
        public InfoType Type;
    }

    [System.Serializable]
    public class InfoElement {
        public string Name;
        public TextMeshProUGUI InfoText;
        public string InfoFormat;
        public InfoData[] InfoDataList;
    }
}
