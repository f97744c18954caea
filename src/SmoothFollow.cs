/*
 * Moves this transform toward FollowThis each LateUpdate with SmoothDamp, and snaps straight to
 * the target on the first frame after the target changes. Nothing happens while FollowThis is
 * null.
 */
using UnityEngine;
using TalGameCommon.Data.Core;

/// <summary>
/// Smooth movement follow another transorm (does nothing if don't have one)
/// </summary>
public class SmoothFollow : UKMonoBehaviour
{
	/// <summary>
	/// Velocity state that SmoothDamp reads and updates each frame.
	/// </summary>
	public Vector3 CurrentVelocity;
	public Transform FollowThis;
	private Transform oldFollowThis;
	public float SmoothTime = 1;

	private bool 	isInCurveMode;
	private Vector3 	initialFollowToCurveOffset;
	
	void LateUpdate()
	{
		if (FollowThis == null)
		{
			return;
		}

		if (oldFollowThis != FollowThis)
		{
			oldFollowThis = FollowThis;
			CachedTransform.position = FollowThis.position;
		}
		else
		{
			var target = FollowThis.transform.position;
			var current = CachedTransform.position;
			CachedTransform.position = Vector3.SmoothDamp(current, target, ref CurrentVelocity, SmoothTime);
		}
	}
	
}
