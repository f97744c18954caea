using System.Collections.Generic;

namespace MireVio
{
	/// <summary>
	/// A value received from the server as timestamped samples, read back for any time by
	/// interpolating between the samples or extrapolating past the last one.
	/// </summary>
	public interface IRemoteValue<T>
	{
		/// <summary>
		/// Adds the sample v for time t.
		/// </summary>
		void Set(double t, T v);

		/// <summary>
		/// The value at time t.
		/// </summary>
		T Get(double t);

		/// <summary>
		/// Eases the previous result toward Get(t) by factor.
		/// </summary>
		T GetLerped(double t, float factor);

		/// <summary>
		/// Forgets samples older than t.
		/// </summary>
		void RemovePast(double t);

		/// <summary>
		/// The stored samples, oldest first.
		/// </summary>
		IEnumerable<RemoteValue<T>.Point> Enum();
	}
}
