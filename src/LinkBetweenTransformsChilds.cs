/*
 * Draws the link with two optional child objects placed at the ends and an optional two-point
 * line. Both children are turned to face from the start toward the end. The line's alpha is read
 * from DistanceAlphaCurve at the distance mapped by UKMathHelper.MapIntoRange from 0..MaxDistance
 * onto 0..1.
 */
using UnityEngine;

public class LinkBetweenTransformsChilds : LinkBetweenTransforms {
	public GameObject ChildFrom;
	public GameObject ChildTo;
	public LineRenderer ChildLineRenderer;
	public float MaxDistance;
	public AnimationCurve DistanceAlphaCurve;

	protected override void Hide() {
		if (ChildFrom != null) ChildFrom.SetActive(false);
		if (ChildTo != null) ChildTo.SetActive(false);
		if (ChildLineRenderer != null) ChildLineRenderer.gameObject.SetActive(false);
	}

	protected override void SetPositions(Vector3 from, Vector3 to) {

		Vector3 dir = to - from;
		Quaternion rot = Quaternion.LookRotation(dir);
		if (ChildFrom != null) {
			ChildFrom.transform.position = from;
			ChildFrom.transform.rotation = rot;
		}
		if (ChildTo != null) {
			ChildTo.transform.position = to;
			ChildTo.transform.rotation = rot;
		}

		if (ChildLineRenderer != null) {
			float d = dir.magnitude;
			float alpha = DistanceAlphaCurve.Evaluate(
				UKMathHelper.MapIntoRange(
					d,
					0f,
					MaxDistance,
					0f,
					1f)
			);

			// Both ends get the same colour, so the alpha is uniform along the line.
			ChildLineRenderer.SetColors(Color.white.SetA(alpha), Color.white.SetA(alpha));
			ChildLineRenderer.SetVertexCount(2);
			ChildLineRenderer.SetPosition(0, from);
			ChildLineRenderer.SetPosition(1, to);
		}
	}

	/// <summary>
	/// Nothing to prepare, because every reference comes from the public fields.
	/// </summary>
	protected override void Setup() {
	}

	protected override void Show() {
		if (ChildFrom != null) ChildFrom.SetActive(true);
		if (ChildTo != null) ChildTo.SetActive(true);
		if (ChildLineRenderer != null) ChildLineRenderer.gameObject.SetActive(true);
	}
}
