using UnityEngine;
using UnityEngine.UI;

using TMPro;

/// <summary>
/// References for one respect history row.
/// </summary>
public class UnityUIRespectListItem : MonoBehaviour
{
    public TextMeshProUGUI Name; // UI text displayed as smallname
    public TextMeshProUGUI Amount; // UI text displayed as amount
    public TextMeshProUGUI Date; // UI text displayed as date
    /// <summary>
    /// Every image here is tinted by the row parity.
    /// </summary>
    public Image[] Backgrounds; // UI Background objects
}
