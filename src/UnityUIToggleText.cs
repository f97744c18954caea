/*
 * Sets a label to ColorHighlight for true and ColorNormal for false; by default these are white
 * and mid grey.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIToggleText : MonoBehaviour
{

	public Text Label;
	public Color ColorNormal = new Color(0.5f, 0.5f, 0.5f);
	public Color ColorHighlight = new Color(1, 1, 1);

	public void Toggle (bool status)
	{
		Label.color = (status) ? ColorHighlight : ColorNormal;
	}
}
