/*
 * Buffers timestamped samples of one remote value and answers reads for a time t. It interpolates
 * between the samples around t, extrapolates past the newest sample for a bounded span, or repeats
 * the last answer. Set appends samples in time order, Get and GetLerped read them, and RemovePast
 * trims old ones. The type-specific math comes from the IValueOperations passed to the
 * constructor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MireVio
{
	public class RemoteValue<T> : IRemoteValue<T>
	{
		public struct Point
		{
			public T Value;
			public double Time;
		}

		private UKList<Point> points = new UKList<Point>();
		private IValueOperations<T> operations;
		private T lastInterpolatedValue;
		private T lastLerpedValue;
		private double extrapolateTimeLimit;

		public RemoteValue(double extrapolateTimeLimit, IValueOperations<T> operations)
		{
			this.extrapolateTimeLimit = extrapolateTimeLimit;
			this.operations = operations;
		}

		/// <summary>
		/// Always leaves at least two samples, so extrapolation still has a pair to work from.
		/// </summary>
		public void RemovePast(double t)
		{
			while (points.Count > 2)
			{
				if (points[0].Time < t)
				{
					points.RemoveAt(0);
				}
				else
				{
					break;
				}
			}
		}

		/// <summary>
		/// Returns the start index of the pair that brackets t, the last index when t is at or past
		/// the newest sample, or -1 when t precedes every sample.
		/// </summary>
		private int FindIndexRightPriorTo(double t)
		{
			for (int i = 0; i < points.Count; ++i)
			{
				if (i < points.Count - 1)
				{
					if (points[i].Time <= t && t <= points[i + 1].Time)
					{
						return i;
					}
				}
				else if (points[i].Time <= t)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Eases toward Get(t) by factor on each call, starting from default(T), so the result
		/// trails the sample curve.
		/// </summary>
		public T GetLerped(double t, float factor)
		{
			lastLerpedValue = operations.Interpolate(lastLerpedValue, Get(t), factor);
			return lastLerpedValue;
		}

		public T Get(double t)
		{
			if (points.Count == 0)
			{
				// Repeats the previous answer, which is default(T) before any sample has been
				// read.
				return lastInterpolatedValue;
			}
			if (points.Count == 1)
			{
				lastInterpolatedValue = points[0].Value;
				return lastInterpolatedValue;
			}
			int idx = FindIndexRightPriorTo(t);
			if (idx == -1)
			{
				return lastInterpolatedValue;
			}
			if (idx == points.Count - 1)
			{
				// Special case extrapolation handling for the most recent value
				Point last = points[points.Count - 1];
				Point secondToLast = points[points.Count - 2];
				if (last.Time - secondToLast.Time > 0 && extrapolateTimeLimit > 0)
				{
					// Float example: samples 0 at 1.0 and 1 at 1.1, limit 0.2, t 1.5 give dt 0.2,
					// speed 10 and a result of 3.
					lastInterpolatedValue = operations.Extrapolate(
						secondToLast.Value, secondToLast.Time
						, last.Value, last.Time
						, System.Math.Min(extrapolateTimeLimit, t - last.Time)
					);
					return lastInterpolatedValue;
				}
				else
				{
					lastInterpolatedValue = last.Value;
					return lastInterpolatedValue;
				}
			}
			else
			{
				// Standard inbetween interpolation
				Point p0 = points[idx];
				Point p1 = points[idx + 1];
				T r = operations.Interpolate(
					p0.Value
					, p1.Value
					, (float)UKMathHelper.MapIntoRange(t, p0.Time, p1.Time, 0, 1));
				lastInterpolatedValue = r;
				return r;
			}
		}

		public void Set(double t, T v)
		{
			// Samples older than the newest are dropped, while an equal time is accepted.
			if (points.Count > 0 && points[points.Count - 1].Time > t)
			{
				return;
			}
			points.Add(new Point { Value = v, Time = t });
		}

		public IEnumerable<Point> Enum()
		{
			foreach (var p in points)
				yield return p;
		}
	}
}
