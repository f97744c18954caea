/*
 * A timed map ping that fades in, holds, fades out and then destroys itself. Init positions and
 * sizes it from the threat level. Start reads how long the fade curves last. While a map is set,
 * the ping is hidden when the player is within Range, and its icon is counter-scaled against the
 * map zoom.
 */
using UnityEngine;

public class UnityUIZergPing : MonoBehaviour
{
	public					UnityUIMap			Map;

	public					RectTransform		Rect;
	public					RectTransform		Icon;
	public					CanvasGroup			Canvas;
	public					float				Radius = 16;
	public					float				RadiusThreatFactor = 0.5f;
	public					float				AlphaHidden;
	public					float				AlphaDefault = 1f;
	public					float				MaxTime = 1f;
	public					AnimationCurve		FadeIn;
	public					AnimationCurve		FadeOut;
	private					Vector2				markerPosition;
	private					Vector2				playerPosition;
	public					float				Range = 50f;

	private					int					curThreatLevel = 0;
	private					float				fadeInTime = 0;
	private					float				fadeOutTime = 0;
	private					float				timer = 0f;

	/// <summary>
	/// Expected to run before Start, because Start's first Refresh already uses MaxTime and, with a
	/// map, its position.
	/// </summary>
	public void	Init(UnityUIMap map, Vector2 position, int threatLevel, float duration = 1)
	{
		Map = map;
		markerPosition = position;
		transform.localPosition = markerPosition;
		MaxTime = duration;
		curThreatLevel = threatLevel;

		// With Radius 16, factor 0.5 and threat level 2: 16 + 16 × 2 × 0.5 = 32.
		Range = Radius + Radius * curThreatLevel * RadiusThreatFactor;
		Rect.sizeDelta = new Vector2(Range, Range);
		Canvas.alpha = AlphaHidden;

		if (Map)
			Rect.localScale = new Vector3(2f, 2f, 2f);
	}

	void	Start()
	{
		// Each fade lasts until its curve's last key, so each curve needs at least one key.
		fadeInTime = FadeIn.keys[FadeIn.length - 1].time;
		fadeOutTime = FadeOut.keys[FadeOut.length - 1].time;
		Refresh();
	}

	void	Update()
	{
		Refresh();
	}

	private void	Refresh()
	{
		timer += Time.deltaTime;

		if (timer <= MaxTime)
		{
			if (timer <= fadeInTime)
				Canvas.alpha = Mathf.Lerp(AlphaHidden, AlphaDefault, FadeIn.Evaluate(timer));
			else if (timer >= MaxTime - fadeOutTime)
				Canvas.alpha = Mathf.Lerp(AlphaDefault, AlphaHidden, FadeOut.Evaluate(timer - MaxTime + fadeOutTime));
			else if (Canvas.alpha != AlphaDefault)
				Canvas.alpha = AlphaDefault;

			if (Map)
			{
				playerPosition = Map.Converter.UnityPosToLocalMapPos(Map.Player.InGameCharacterTransform.position);

				// This overrides any fade for the frame, so the ping stays invisible while the
				// player is inside its range.
				if (Vector2.Distance(markerPosition, playerPosition) <= Range)
					Canvas.alpha = 0f;
			}
		}
		else
			Destroy(gameObject);

		if (Map)
			Icon.localScale = new Vector3(1f / Map.zoom, 1f / Map.zoom, 1f / Map.zoom);
	}
}
