/*
 * Remote float buffer with linear blending and velocity extrapolation from the shared operations.
 */
namespace MireVio
{
	public class RemoteValueFloat : RemoteValue<float>
	{
		public RemoteValueFloat(float extrapolateTime) : base(extrapolateTime, ValueOperationsCommon.Float)
		{
		}
	}
}
