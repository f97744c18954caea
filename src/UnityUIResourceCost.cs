/*
 * Holds the inspector references for one resource-cost display and has no behaviour of its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIResourceCost : MonoBehaviour
{
    public TextMeshProUGUI TextResource;
    public TextMeshProUGUI TextName;
    public Image ImageResource;
    public UnityUITooltipStatic Tooltip;
    public bool ShowCount;
}
