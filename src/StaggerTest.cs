using UnityEngine;
using TalGameCommon.Data.Core;

/// <summary>
/// Draws the intersections of two families of rings spaced dR apart, with every staggerInterval-th
/// ring pushed outward by staggerDistance.
/// </summary>
public class StaggerTest : MonoBehaviour
{
	public float PointRadius = 0.025f;
	public Vector2 Ac = new Vector2(-2, -2);
	public float ArBase = 1.0f;
	public Vector2 Bc = new Vector2(-2, 2);
	public float BrBase = 1.0f;
	public int staggerInterval = 3;
	public int iterations = 100;

	/// <summary>
	/// With PointRadius 0.025, rings are 0.0625 apart and the stagger offset is 0.01875.
	/// </summary>
	private float dR { get { return 2.5f * PointRadius; } }
	private float staggerDistance { get { return 0.3f * dR; } }

	UnityEngine.Vector2[] intersectCircles(UnityEngine.Vector2 p0, float r0, UnityEngine.Vector2 p1, float r1)
	{
		// Calculate d using coordinate arithmetic.
		float d = UnityEngine.Vector2.Distance(p0, p1);

		// Check for impossible result. Too far apart.
		if (d > r0 + r1)
			return new UnityEngine.Vector2[] { };

		// Check for impossible result. One circle contains the other.
		if (d < Mathf.Abs(r0 - r1))
			return new UnityEngine.Vector2[] { };

		// Check for impossible result. Circles are the same.
		if (d == 0 && r0 == r1)
			return new UnityEngine.Vector2[] { };

		// Calculate a using r0, r1, and d.
		float a = ((r0 * r0) - (r1 * r1) + (d * d)) / (2.0f * d);

		// Calculate h using r0 and a.
		float h = Mathf.Sqrt(Mathf.Abs((r0 * r0) - (a * a)));

		// Unit vector from p0 to p1; d is never zero here because equal centres are rejected
		// above.
		float delta_x = (p1.x - p0.x) / d;
		float delta_y = (p1.y - p0.y) / d;

		float midX = p0.x + (a * delta_x);
		float midY = p0.y + (a * delta_y);

		float offsetX = h * delta_y;
		float offsetY = h * delta_x;

			// Only one of the two intersection points is returned, the one on a single side of the
			// centre line.
			return new UnityEngine.Vector2[] { new UnityEngine.Vector2(
			 midX + offsetX, midY - offsetY						)};

	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.magenta;
		Gizmos.DrawSphere(new Vector3(Ac.x, 0f, Ac.y), 0.05f);

		Gizmos.DrawSphere(new Vector3(Bc.x, 0f, Bc.y), 0.05f);

		Gizmos.color = Color.magenta;
		for (int i = 0; i < iterations; i++)
		{
			var ArRaw = ArBase + (dR * i);
			
			for (int j = 0; j < iterations; j++)
			{
				var BrRaw = BrBase + (dR * j);

				
				// A's radius is staggered by j and B's by i, so the offset pattern depends on the
				// other ring's index.
				float Ar = ArRaw + (j % staggerInterval > 0 ? 0.0f : staggerDistance);
				float Br = BrRaw + (i % staggerInterval > 0 ? 0.0f : staggerDistance);

				UnityEngine.Vector2[] v3 = intersectCircles(Ac, Ar, Bc, Br);

				foreach (var q in v3)
				{
					Gizmos.DrawSphere(new Vector3(q.x, 0f, q.y), 0.01f);
				}
			}
		}
	}
}
