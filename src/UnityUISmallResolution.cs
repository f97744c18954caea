using TalGameCommon;
using UnityEngine;
using UnityEngine.UI;

public class UnityUISmallResolution : MonoBehaviour
{
    public CanvasScaler Scaler;

	public float ScaleResolutionMin = 1280;
    public float MinScale = 0.5f;

    // the screen width the scale factor was last computed for
    private int screenWidth;

    void Update()
    {
        if (screenWidth != Screen.width)
        {
            screenWidth = Screen.width;
			// Scales linearly with width against the reference, floored at MinScale, e.g. 640 /
			// 1280 = 0.5, and 960 / 1280 = 0.75.
			Scaler.scaleFactor = Mathf.Max(MinScale, (float)screenWidth / ScaleResolutionMin);
        }
    }
}
