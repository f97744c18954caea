/*
 * Holds the image and count label that one table row shows.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UnityUIInfoItemTableHUDEntry : MonoBehaviour {
    public Image Image;
    public TextMeshProUGUI Text;
}
