/*
 * Moves the object along Direction at Speed in whichever of Update, FixedUpdate or LateUpdate Mode
 * selects, with Delta choosing the time step.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConstantMove : MonoBehaviour
{
	public Vector3 Direction;
	public float Speed;
	public enum UpdateType
	{
		NORMAL,
		FIXED,
		LATE
	}
	public enum DeltaType
	{
		NORMAL,
		FIXED,
		SMOOTH
	}

	public DeltaType Delta;
	public UpdateType Mode;

	/// <summary>
	/// When set and not empty, Update stores each delta at index frameCount modulo the count, so a
	/// list of 5 holds the last five frames.
	/// </summary>
	public List<float> Deltas = null;

	private float GetDelta()
	{
		switch (Delta)
		{
			case DeltaType.NORMAL:
				return Time.deltaTime;
			case DeltaType.FIXED:
				return Time.fixedDeltaTime;
			case DeltaType.SMOOTH:
				return Time.smoothDeltaTime;
			default:
				return 0.0f;
		}
	}

	void LateUpdate()
	{
		if (Mode == UpdateType.LATE)
		{
			transform.Translate(Direction * Speed * GetDelta());
		}
	}

	void Update ()
	{
		if (Deltas != null && Deltas.Count > 0)
		{
			Deltas[Time.frameCount % Deltas.Count] = GetDelta();
		}
		if (Mode == UpdateType.NORMAL)
		{
			transform.Translate(Direction * Speed * GetDelta());
		}
	}

	void FixedUpdate()
	{
		if (Mode == UpdateType.FIXED)
		{
			transform.Translate(Direction * Speed * GetDelta());
		}
	}
}
