/*
 * Fills one leaderboard row's texts from a 1-based position, name and score, and stripes the
 * background by parity, so position 1 takes oddColor and 2 takes evenColor.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardRow : MonoBehaviour
{
    // Dependencies
    public Text positionText;
    public Text nameText;
    public Text scoreText;
    public Image background;
    public Color evenColor;
    public Color oddColor;

    public void Set(int position, string name, int score)
    {
        // Update the value displayed
        positionText.text = position.ToString();
        nameText.text = name;
        scoreText.text = score.ToString();
        background.color = position % 2 == 0 ? evenColor : oddColor;
    }
}
