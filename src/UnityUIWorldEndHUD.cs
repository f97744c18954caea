/*
 * Repeats a screen fade over FadeImage: after each FadeInterval seconds it plays FadeAnimation
 * once, using the curve value times FadeColor's alpha, clamped to 0..1, as the alpha, and shows
 * zero alpha between plays.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIWorldEndHUD : MonoBehaviour
{
	public Image FadeImage;
	public Color FadeColor;
	public float FadeInterval;
	public AnimationCurve FadeAnimation;

	private float intervalTime = 0;
	private float fadeTime = 0;
	private float fadeTimeMax = 0;
	private bool isFading = false;

	void Start()
	{
		// One play lasts up to the last curve key's time, so the curve needs at least one key.
		fadeTimeMax = FadeAnimation.keys[FadeAnimation.length - 1].time;
	}

	private void Update()
	{
		UnityUIHelper.SetColor(FadeImage, new Color(FadeColor.r, FadeColor.g, FadeColor.b, 
			Mathf.Clamp01(GetFadeStrength() * FadeColor.a)), 0.01f);
	}

	float GetFadeStrength()
	{
		intervalTime += Time.deltaTime;

		if (intervalTime >= FadeInterval)
		{
			intervalTime = 0;
			isFading = true;
		}

		if (isFading)
		{
			fadeTime += Time.deltaTime;

			if (fadeTime >= fadeTimeMax)
			{
				fadeTime = 0;
				isFading = false;
			}
			else
			{
				return FadeAnimation.Evaluate(fadeTime);
			}
		}

		return 0;
	}
}
