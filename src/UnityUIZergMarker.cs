/*
 * Pulses the arrow's colour along a gradient using |sin(timer × FadeSpeed)|, about 3.2 pulses per
 * second at the default of 10.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIZergMarker : MonoBehaviour
{
	public	Image			Arrow;
	public	Image			Icon;
	public	CanvasGroup		Canvas;
	public	Gradient		ColorGradient;
	public	float			FadeSpeed = 10f;

	private	float			timer = 0f;

	void			Update()
	{
		timer += Time.deltaTime;
		Arrow.color = ColorGradient.Evaluate(Mathf.Abs(Mathf.Sin(timer * FadeSpeed)));
	}
}
