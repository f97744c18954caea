/*
 * Holds the text, image and object references that one reward list row fills in.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class UnityUIRewardListItem : MonoBehaviour
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Type;
    public GameObject Content;
    public Image Artwork;
    public TextMeshProUGUI UnlockXp;
    public Image Icon;
}
