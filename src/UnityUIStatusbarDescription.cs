/*
 * Writes a progress slider and three labels for rank and fame. SetValue passes its value straight
 * to the slider, SetLevel fills the current and next rank labels, and SetExperience prints min and
 * max rounded to whole numbers before the LangFame text.
 */
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class UnityUIStatusbarDescription : MonoBehaviour
{
    public string FormatText = "{0}";

    public Slider Statusbar;

    public TextMeshProUGUI CurrentLevelText;

    public TextMeshProUGUI ExperienceText;

    public TextMeshProUGUI NextLevelText;

    public float ValueSpace;
    public string LangCurrentRank;

    public string LangNextRank;

    public string LangFame;

    public void SetValue(float value) {
        Statusbar.value = value;        
    }
    
    public void SetLevel(int level) {
        UnityUIHelper.SetTextFormat(CurrentLevelText, "{0}: <color=#2CC0A3>{1}</color>", LangCurrentRank._(), level);
        // The next rank is always shown as level + 1, so level 4 shows 5.
        UnityUIHelper.SetTextFormat(NextLevelText, "{0}: <color=#2CC0A3>{1}</color>", LangNextRank._(), level + 1);
    }

    public void SetExperience(float min, float max) {
        UnityUIHelper.SetTextFormat(ExperienceText, "<color=#2CC0A3>{0:0.}</color> / <color=#2CC0A3>{1:0.}</color> {2}",
            min, max, LangFame._());
    }
}
