/*
 * Holds the icon and text references that one HUD challenge row fills.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIChallengeItemHUD : MonoBehaviour
{
    public Image Icon;
    public TextMeshProUGUI Text;
    public TextMeshProUGUI Score;
}
