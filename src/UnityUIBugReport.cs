/*
 * Shows a prompt naming the key currently bound to bug reporting, and rewrites it whenever a
 * "keybindings.changed" message arrives after Start.
 */
using TMPro;
using UnityEngine;

public class UnityUIBugReport : MonoBehaviour
{
    public TextMeshProUGUI Text;

    private void Start()
    {
        UKMessenger.AddListener("keybindings.changed", gameObject, RefreshDescription);
        RefreshDescription();
    }

    private void RefreshDescription()
    {
        UnityUIHelper.SetTextFormat(Text, "Press <color=#{0}>[{1}]</color> to report a bug", "55AEDA", UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.BUG_REPORT));
    }
}
