using UnityEngine;

namespace MireVio
{
	public class ValueOperationsQuaternion : IValueOperations<Quaternion>
	{
		public Quaternion Interpolate(Quaternion v0, Quaternion v1, float factor)
		{
			return Quaternion.Lerp(v0, v1, factor);
		}
		public Quaternion Extrapolate(Quaternion v0, double t0, Quaternion v1, double t1, double dt)
		{
			// It's too risky do not have a bug which causes somewhere sometimes the Quaternion
			// not to be normalized.
			// http://answers.unity3d.com/questions/110776/how-do-i-check-if-a-quaternion-is-normalized.html
			return v1;
		}
		public Quaternion Change(Quaternion val, Quaternion change)
		{
			// The change is applied as a rotation multiplied on the right of val.
			return val * change;
		}
		public Quaternion GetChangeFromAToB(Quaternion a, Quaternion b)
		{
			// The delta is the rotation which, multiplied on the right of a, yields b.
			return Quaternion.Inverse(a) * b;
		}
		public bool IsZero(Quaternion a)
		{
			//fix NET under / overflows
			const float e = float.Epsilon;
			const float ew = 1 - e;
			return -e < a.x && a.x < e
				&& -e < a.y && a.y < e
				&& -e < a.z && a.z < e
				&& 1 < a.w && a.w < ew;
		}
	}
}
