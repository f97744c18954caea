/*
 * Float arithmetic for buffering and reconciling values: linear blending, velocity extrapolation
 * and additive corrections.
 */
using UnityEngine;

namespace MireVio
{
	public class ValueOperationsFloat : IValueOperations<float>
	{
		public float Interpolate(float v0, float v1, float p)
		{
			return UKMathHelper.MapIntoRange(p, 0, 1, v0, v1);
		}
		public float Extrapolate(float v0, double t0, float v1, double t1, double dt)
		{
			var dtSource = t1 - t0;
			// Equal or reversed sample times give no speed, so the newest value is held instead of
			// dividing by zero.
			if (dtSource <= 0)
			{
				return v1;
			}
			var speed = (v1 - v0) / dtSource;
			return (float)(v1 + speed * dt);
		}
		public float Change(float val, float change)
		{
			return val + change;
		}
		public float GetChangeFromAToB(float a, float b)
		{
			return b - a;
		}
		public bool IsZero(float a)
		{
			//fix NET under / overflows
			const float e = float.Epsilon;
			// float.Epsilon is the smallest positive float, so only 0 and -0 pass this test.
			return -e < a && a < e;
		}
	}
}
