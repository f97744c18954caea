/*
 * Remote Vector2 buffer with component blending and constant-velocity extrapolation.
 */
using UnityEngine;

namespace MireVio
{
	public class RemoteValueVector2 : RemoteValue<Vector2>
	{
		public RemoteValueVector2(float extrapolateTime) : base(extrapolateTime, ValueOperationsCommon.Vector2)
		{
		}
	}
}
