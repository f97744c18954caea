/*
 * Menu entry whose label is the translation of "INGAME_UI." plus the upper-cased text; for
 * example, "drop" looks up "INGAME_UI.DROP".
 */
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIContextMenuItem : MonoBehaviour
{
    #pragma warning disable 0108

    public TMPro.TextMeshProUGUI MenuLabel;
    public Button MenuButton;

    public void SetText(string text)
    {
        UnityUIHelper.SetText(MenuLabel, Tr._("INGAME_UI." + text.ToUpper()));
    }
    #pragma warning restore 0108
}
