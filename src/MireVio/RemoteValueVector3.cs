/*
 * Remote Vector3 buffer that, unlike the other bindings, takes its extrapolation limit as a
 * double.
 */
using UnityEngine;

namespace MireVio
{
	public class RemoteValueVector3 : RemoteValue<Vector3>
	{
		public RemoteValueVector3(double extrapolateTime) : base(extrapolateTime, ValueOperationsCommon.Vector3)
		{
		}
	}
}
