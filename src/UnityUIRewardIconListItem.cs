/*
 * References the slider and icon image of a reward icon row.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class UnityUIRewardIconListItem : MonoBehaviour
{
    public Slider Slider;

    public Image Icon;
}
