/*
 * Remote int buffer whose shared operations round the float blend to an integer.
 */
namespace MireVio
{
	public class RemoteValueInt : RemoteValue<int>
	{
		public RemoteValueInt(float extrapolateTime) : base(extrapolateTime, ValueOperationsCommon.Int)
		{
		}
	}
}
