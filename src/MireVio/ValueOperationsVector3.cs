/*
 * Vector3 operations that match the Vector2 ones: lerp, velocity extrapolation, and corrections by
 * addition.
 */
using UnityEngine;

namespace MireVio
{
	public class ValueOperationsVector3 : IValueOperations<Vector3>
	{
		public Vector3 Interpolate(Vector3 v0, Vector3 v1, float factor)
		{
			return Vector3.Lerp(v0, v1, factor);
		}
		public Vector3 Extrapolate(Vector3 v0, double t0, Vector3 v1, double t1, double dt)
		{
			var dtSource = t1 - t0;
			if (dtSource <= 0)
			{
				return v1;
			}
			// Both time spans are cast to float to match Unity's Vector3 operators.
			var speed = (v1 - v0) / (float)dtSource;
			return v1 + speed * (float)dt;
		}
		public Vector3 Change(Vector3 val, Vector3 change)
		{
			return val + change;
		}
		public Vector3 GetChangeFromAToB(Vector3 a, Vector3 b)
		{
			return b - a;
		}
		public bool IsZero(Vector3 a)
		{
			var e = float.Epsilon;
			// A squared length under float.Epsilon means in practice only a zero vector counts as
			// zero.
			return a.sqrMagnitude < e;
		}
	}
}
