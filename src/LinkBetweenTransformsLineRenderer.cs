/*
 * Draws the link with the LineRenderer on the same object. Setup caches the renderer, Show and
 * Hide toggle its enabled flag, and SetPositions writes a two-point line.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LinkBetweenTransformsLineRenderer : LinkBetweenTransforms {
	private LineRenderer lineRenderer;

	protected override void Hide() {
		if (lineRenderer != null) lineRenderer.enabled = false;
	}

	/// <summary>
	/// Relies on Setup having cached lineRenderer during Awake.
	/// </summary>
	protected override void SetPositions(Vector3 from, Vector3 to) {
		lineRenderer.SetVertexCount(2);
		lineRenderer.SetPosition(0, from);
		lineRenderer.SetPosition(1, to);
	}

	protected override void Setup() {
		this.lineRenderer = GetComponent<LineRenderer>();
	}

	protected override void Show() {
		if (lineRenderer != null) lineRenderer.enabled = true;
	}
}
