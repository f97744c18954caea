/*
 * Shows a row of heart images for a character with limited lives, redrawing them only when the
 * lives count changes. When there are more lives than heart slots, it also shows a plus icon with
 * the surplus.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUILivesLeft : MonoBehaviour
{
    public UnityUIDataCharacter targetData;
    public GameObject HeartsUI;
    public Image[] HeartArrayUI;
    public Image HeartPlusUI;
    public Text HeartTextUI;
    public Sprite HeartFull;
    public Sprite HeartEmpty;

    /// <summary>
    /// Starts at -1 so the first frame with limited lives redraws for any non-negative lives count.
    /// </summary>
    private int lastLiveLeft = -1;

    private void Update()
    {
        HeartsUI.gameObject.SetActive(targetData.HasLimitedLives);

        if (targetData.HasLimitedLives
            && lastLiveLeft != targetData.LivesLeft)
        {
            for (var i = 0; i < HeartArrayUI.Length; i++)
            {
                // Heart i is full while more than i lives remain: 3 lives over 5 hearts fill slots
                // 0 to 2, and 7 lives over 5 hearts show "+2".
                if (targetData.LivesLeft > i)
                {
                    HeartArrayUI[i].sprite = HeartFull;
                }
                else
                {
                    HeartArrayUI[i].sprite = HeartEmpty;
                }
            }

            lastLiveLeft = targetData.LivesLeft;

            HeartPlusUI.gameObject.SetActive(targetData.LivesLeft > HeartArrayUI.Length);
            HeartTextUI.text = string.Format("+{0}", targetData.LivesLeft - HeartArrayUI.Length);
        }
    }
}
