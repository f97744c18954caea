/*
 * Vector2 operations: component lerp, constant-velocity extrapolation from the last two samples,
 * and additive corrections.
 */
using UnityEngine;

namespace MireVio
{
	public class ValueOperationsVector2 : IValueOperations<Vector2>
	{
		public Vector2 Interpolate(Vector2 v0, Vector2 v1, float factor)
		{
			return Vector2.Lerp(v0, v1, factor);
		}
		public Vector2 Extrapolate(Vector2 v0, double t0, Vector2 v1, double t1, double dt)
		{
			var dtSource = t1 - t0;
			if (dtSource <= 0)
			{
				return v1;
			}
			// Times are narrowed to float because Unity vectors divide and scale by float values.
			var speed = (v1 - v0) / (float)dtSource;
			return v1 + speed * (float)dt;
		}
		public Vector2 Change(Vector2 val, Vector2 change)
		{
			return val + change;
		}
		public Vector2 GetChangeFromAToB(Vector2 a, Vector2 b)
		{
			return b - a;
		}
		public bool IsZero(Vector2 a)
		{
			// Compares the squared length with float.Epsilon, so in practice only a zero vector,
			// or one whose squared components underflow, passes.
			var e = float.Epsilon;
			return a.sqrMagnitude < e;
		}
	}
}
