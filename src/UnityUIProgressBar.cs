/*
 * Sizes a bar and its percentage label from the percent field, applying changes only on frames
 * where the value differs.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIProgressBar : MonoBehaviour
{
	public RectTransform Bar;

	public Text Label;

	public float percent = 100f;

	private float maxWidth;

	private float maxHeight;

	private float percentOld;

	/// <summary>
	/// Records the bar's full size and starts it at zero width with a "0%" label.
	/// </summary>
	private void Start()
	{
		if (Bar != null)
		{
			maxWidth = Bar.rect.width;
			maxHeight = Bar.rect.height;
			Bar.sizeDelta = new Vector2(0f, maxHeight);
		}
		if (Label != null)
		{
			Label.text = "0%";
		}
	}

	private void Update()
	{
		// percent is read as a fraction: with maxWidth 200 and percent 0.25 the bar is 50 wide and
		// the label shows "25%".
		if (percent != percentOld)
		{
			if (Bar != null)
			{
				Bar.sizeDelta = new Vector2(maxWidth * percent, maxHeight);
			}
			if (Label != null)
			{
				Label.text = $"{Mathf.RoundToInt(percent * 100f)}%";
			}
			percentOld = percent;
		}
	}
}
