/*
 * Holds the text and background references that UnityUIClanDefenseList fills for each history row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIClanDefenseListItem : MonoBehaviour
{
    public TextMeshProUGUI Phase;

    public TextMeshProUGUI Amount;

    public TextMeshProUGUI Date;

    public TextMeshProUGUI Rank;

    public Image[] Backgrounds;
}
