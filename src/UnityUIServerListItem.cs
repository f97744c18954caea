/*
 * Holds references to one server row's label, connect button and tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIServerListItem : MonoBehaviour
{
    public Text ServerName;

    public Button ServerConnect;

    public UnityUITooltipStatic ServerTooltip;
}
