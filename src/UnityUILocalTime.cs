/*
 * Shows a list of configured hours converted to the machine's local time, inserted into a
 * translated format string.
 */
using UnityEngine;
using TMPro;
using System;

public class UnityUILocalTime : MonoBehaviour {
    public TextMeshProUGUI Label;
    public bool ConvertToPM;
    public int[] Hours;
    public string TextFormat = "{0}";
    string[] utcHours;
    // Use this for initialization
    void Start() {
        int offset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
        utcHours = new string[Hours.Length];
        for (int i = 0; i < Hours.Length; i++) {
            // Adding the UTC offset and 24 before the modulo keeps the result in 0 to 23: hour 1
            // with offset -3 gives 22. With ConvertToPM, 0 becomes 12AM and 22 becomes 10PM.
            int hour = (Hours[i] + offset + 24) % 24;
            utcHours[i] = string.Format(ConvertToPM? hour<12?"{0}AM":"{0}PM":"{0}:00", ConvertToPM? hour>12?hour-12:(hour==0?12:hour):hour);
        }
        Translation.AddTranslationListener(TextFormat, gameObject, SetTranslation);
    }
    public void SetTranslation(string key, string translation) {
        UnityUIHelper.SetTextFormat(Label, translation, utcHours);
    }
}
