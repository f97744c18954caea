/*
 * Integer operations that reuse the float blend and extrapolation and round the result;
 * corrections are plain integer differences.
 */
using UnityEngine;

namespace MireVio
{
	public class ValueOperationsInt : IValueOperations<int>
	{
		private ValueOperationsFloat floatInterpolator = new ValueOperationsFloat();
		public int Interpolate(int v0, int v1, float factor)
		{
			// Mathf.RoundToInt rounds halves to even, so blending 1 to 2 at 0.5 gives 2, and
			// blending 2 to 3 at 0.5 also gives 2.
			return Mathf.RoundToInt(floatInterpolator.Interpolate(v0, v1, factor));
		}
		public int Extrapolate(int v0, double t0, int v1, double t1, double dt)
		{
			return Mathf.RoundToInt(floatInterpolator.Extrapolate(v0, t0, v1, t1, dt));
		}
		public int Change(int val, int change)
		{
			return val + change;
		}
		public int GetChangeFromAToB(int a, int b)
		{
			return b - a;
		}
		public bool IsZero(int a)
		{
			return a == 0;
		}
	}
}
