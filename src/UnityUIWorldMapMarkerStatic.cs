/*
 * Draws one static map marker: it spins a blink overlay while IsBlinking, shows or hides that
 * overlay when the flag changes, and each frame passes the map-local spot of Position to
 * UnityUIHelper.SetTransformLocalPosition with 0.1.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIWorldMapMarkerStatic : MonoBehaviour
{
	[NonSerialized]
	public Vector2 Position;
	UnityUIWorldMap map;
	public Image MarkerImage;
	public Text MarkerText;
	public Image BlinkAnimation;
	public bool IsBlinking;
	public int Layer;
	public float BlinkInterval = 2.0f;
	bool wasBlinking = false;

	// Use this for initialization
	void Start()
	{
		// Needs a UnityUIWorldMap up the hierarchy, which Update uses every frame.
		map = transform.GetComponentInParent<UnityUIWorldMap>();
		BlinkAnimation.gameObject.SetActive(IsBlinking);
	}

	// Update is called once per frame
	void Update()
	{
		if (IsBlinking)
		{
			// Turns clockwise at 100 degrees per second.
			BlinkAnimation.transform.Rotate(new Vector3(0, 0, 1), -Time.deltaTime * 100.0f);
		}
		if (wasBlinking != IsBlinking)
		{
			BlinkAnimation.gameObject.SetActive(IsBlinking);
			wasBlinking = IsBlinking;
		}

		Vector3 localPosition = map.Converter.MapPositionToLocalMapPos(Position);
		UnityUIHelper.SetTransformLocalPosition(transform, localPosition, 0.1f);
	}
}
