/*
 * References for one challenge list row: the three alternative panels, texts and images, and the
 * redraw button. It also holds the colours per challenge period, which the list's SetContent
 * applies to the name, line and icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIChallengeListItem : MonoBehaviour
{
    public GameObject Challenge;
    public GameObject Locked;
    public GameObject BuyNow;
    public TextMeshProUGUI EventName;
    public TextMeshProUGUI EventTime;
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI LockText;
    public Image Line;
    public Image IconColor;
    public TextMeshProUGUI XP;
    public TextMeshProUGUI DescriptionText;
    public Image DescriptionPanel;
    public TextMeshProUGUI ProgressValueText;
    public Image Border;
    public Image Refresh;
    public Button RefreshButton;

    public Color DefaultColor;
    public Color DailyColor;
    public Color WeeklyColor;
    public Color MonthlyColor;
}
