/*
 * Remote bool buffer whose shared operations never blend values and hold the newest value.
 */
namespace MireVio
{
	public class RemoteValueBool : RemoteValue<bool>
	{
		public RemoteValueBool(float extrapolateTime) : base(extrapolateTime, ValueOperationsCommon.Bool)
		{
		}
	}
}
