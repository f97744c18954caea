namespace MireVio
{
	/// <summary>
	/// The arithmetic the value histories need for one value type: blending two values, continuing
	/// a motion past the last sample, and describing a correction as a change that can be applied to
	/// other values.
	/// </summary>
	public interface IValueOperations<T>
	{
		/// <summary>
		/// The value a fraction p of the way from v0 to v1; p 0 gives v0 and 1 gives v1.
		/// </summary>
		T Interpolate(T v0, T v1, float p);

		/// <summary>
		/// The value dt after t1, continuing the change from v0 at t0 to v1 at t1.
		/// </summary>
		T Extrapolate(T v0, double t0, T v1, double t1, double dt);

		/// <summary>
		/// val with change applied.
		/// </summary>
		T Change(T val, T change);

		/// <summary>
		/// The change that turns a into b, so that Change(a, GetChangeFromAToB(a, b)) is b.
		/// </summary>
		T GetChangeFromAToB(T a, T b);

		/// <summary>
		/// True when change would leave a value as it is.
		/// </summary>
		bool IsZero(T change);
	}
}
