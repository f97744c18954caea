/*
 * Switches this element's width between MinWidth and MaxWidth depending on whether the screen is
 * narrower than Resolution.
 */
using UnityEngine;

public class UnityUIResolutionScale : MonoBehaviour
{
	public int Resolution = 1280;

	public float MinWidth = 600f;

	public float MaxWidth = 700f;

	public RectTransform rect;

	private int screenWidth;

	private void Start()
	{
		rect = base.transform.GetComponent<RectTransform>();
	}

	private void Update()
	{
		// Runs only when the screen width changes; screenWidth starts at 0, so the first frame
		// always applies.
		if (screenWidth != Screen.width)
		{
			screenWidth = Screen.width;
			if (rect != null)
			{
				// Example: a 1024-pixel-wide screen is below 1280, so the width becomes 600; the
				// height is kept.
				rect.sizeDelta = new Vector2((screenWidth < Resolution) ? MinWidth : MaxWidth, rect.sizeDelta.y);
			}
		}
	}
}
