/*
 * Remote string buffer whose values switch at the midpoint and hold past the newest sample.
 */
namespace MireVio
{
	public class RemoteValueString : RemoteValue<string>
	{
		public RemoteValueString(float extrapolateTime) : base(extrapolateTime, ValueOperationsCommon.String)
		{
		}
	}
}
