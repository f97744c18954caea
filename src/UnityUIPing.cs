/*
 * An expanding, fading ping marker that destroys itself MaxTime seconds after it starts. Each
 * frame it maps the elapsed time into the range 0 to 1 and evaluates ScaleCurve and AlphaCurve at
 * that point. It scales the starting size by a value between MinScale and MaxScale and sets the
 * image alpha. Calling Init before Start sets the duration and start time, and stops Start from
 * resetting them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UnityUIPing : UKMonoBehaviour
{
	[FormerlySerializedAs("color")]
	public Color Color = new Color(1.0f, 0.75f, 0.0f, 1.0f);
	
	public float MinScale = 1.0f;
	public float MaxScale = 2.0f;
	
	public float MaxTime = 3.0f;
	public float StartTime;
	
	public AnimationCurve ScaleCurve;
	public AnimationCurve AlphaCurve;
	
	Image image;
	RectTransform rect;
	Vector2 initialSize;
	
	void Start()
	{
		if (!isInitDone)
		{
			image = CachedTransform.GetComponent<Image>();
			rect = CachedTransform.GetComponent<RectTransform>();
			initialSize = rect.sizeDelta;
			image.color = Color;
			StartTime = Time.time;
		}
	}
	
	void Refresh()
	{
		// The lifetime is checked first, so the marker is destroyed even when no scale curve is
		// set.
		if (Time.time >= StartTime + MaxTime)
		{
			Destroy(gameObject);
			return;
		}
			
		if (ScaleCurve == null)
		{
			return;
		}
		
		float time = UKMathHelper.MapIntoRange(Time.time, StartTime, StartTime + MaxTime, 0.0f, 1.0f);
		
		float scale = UKMathHelper.MapIntoRange(ScaleCurve.Evaluate(time), 0.0f, 1.0f, MinScale, MaxScale);
		float alpha = AlphaCurve.Evaluate(time);
		
		// The size is recomputed from the stored starting size every frame, so scaling does not
		// compound; for example, a scale of 1.5 on 100×40 gives 150×60.
		rect.sizeDelta = new Vector2(initialSize.x * scale, initialSize.y * scale);
		image.color = new Color(Color.r, Color.g, Color.b, alpha);
	}
	
	bool isInitDone;
	public void Init(float duration)
	{
		isInitDone = true;
		
		image = CachedTransform.GetComponent<Image>();
		rect = CachedTransform.GetComponent<RectTransform>();
		initialSize = rect.sizeDelta;
		image.color = Color;
		
		this.MaxTime = duration;
		this.StartTime = Time.time;
		
		Refresh();
	}
	
	void Update()
	{
		Refresh();
	}
}
