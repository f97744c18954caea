/*
 * Remote rotation buffer that blends with Quaternion.Lerp and holds the newest rotation instead of
 * extrapolating.
 */
using UnityEngine;

namespace MireVio
{
	public class RemoteValueQuaternion : RemoteValue<Quaternion>
	{
		public RemoteValueQuaternion(float extrapolateTime) : base(extrapolateTime, ValueOperationsCommon.Quaternion)
		{
		}
	}
}
