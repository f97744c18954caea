/*
 * String operations that swap whole values: they switch at the midpoint, never extrapolate, and
 * make corrections that replace rather than add.
 */
namespace MireVio
{
	public class ValueOperationsString : IValueOperations<string>
	{
		public string Interpolate(string v0, string v1, float factor)
		{
			return factor <= 0.5f ? v0 : v1;
		}
		public string Extrapolate(string v0, double t0, string v1, double t1, double dt)
		{
			return v1;
		}
		public string Change(string val, string change)
		{
			return change;
		}
		public string GetChangeFromAToB(string a, string b)
		{
			return b;
		}
		/// <summary>
		/// Never zero, so every acknowledged string overwrites the later entries.
		/// </summary>
		public bool IsZero(string a)
		{
			return false;
		}
	}
}
