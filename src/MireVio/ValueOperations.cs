/*
 * Defines bool operations, which treat a value as a whole rather than as a quantity. Also holds
 * one shared instance of each value operations type for the RemoteValue subclasses to use.
 */
using System;
using UnityEngine;

namespace MireVio
{
	public class ValueOperationsBool : IValueOperations<bool>
	{
		public bool Interpolate(bool v0, bool v1, float p)
		{
			// A factor of exactly 0.5 still yields v0; only a factor above 0.5 switches to v1.
			return p <= 0.5f ? v0 : v1;
		}
		public bool Extrapolate(bool v0, double t0, bool v1, double t1, double dt)
		{
			return v1;
		}
		public bool Change(bool val, bool change)
		{
			return change;
		}
		public bool GetChangeFromAToB(bool a, bool b)
		{
			return b;
		}
		/// <summary>
		/// Never zero, so ValueChanges.Ack always applies a bool correction, replacing the current
		/// and later values with the acked one.
		/// </summary>
		public bool IsZero(bool a)
		{
			return false;
		}
	}

	public static class ValueOperationsCommon
	{
		public readonly static ValueOperationsFloat Float = new ValueOperationsFloat();
		public readonly static ValueOperationsVector3 Vector3 = new ValueOperationsVector3();
		public readonly static ValueOperationsVector2 Vector2 = new ValueOperationsVector2();
		public readonly static ValueOperationsQuaternion Quaternion = new ValueOperationsQuaternion();
		public readonly static ValueOperationsBool Bool = new ValueOperationsBool();
		public readonly static ValueOperationsInt Int = new ValueOperationsInt();
		public readonly static ValueOperationsString String = new ValueOperationsString();
	}
}
