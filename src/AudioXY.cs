/*
 * Maps the audio listener's position inside a box centred on this object to two values, which are
 * sent to Pd while the listener is in the box.
 */
using UnityEngine;

public class AudioXY : UKMonoBehaviour
{
	public float CurrentX;
	public float CurrentZ;
	public bool  CurrentActive;

	public string LabelX;
	public string LabelZ;

	public float MinX;
	public float MaxX;
	public float MinZ;
	public float MaxZ;

	public Vector3 Size;
	private Bounds bounds;

	void Start()
	{
		// The box is fixed at `Start`, but `rel` uses the current position, so moving the object
		// later shifts the mapping but not the containment test.
		bounds = new Bounds( transform.position, Size );
	}

	private void Update()
	{
		Vector3 targetPosition = GetTargetPosition();
		CurrentActive = bounds.Contains( targetPosition );
		if ( CurrentActive )
		{
			Vector3 rel = targetPosition - CachedTransform.position;
			Vector3 s2 = Size / 2.0f;
			// The box edges at -Size/2 and +Size/2 on each axis become `Min` and `Max` of that
			// axis.
			CurrentX = UKMathHelper.MapIntoRange( rel.x, -s2.x, s2.x, MinX, MaxX );
			CurrentZ = UKMathHelper.MapIntoRange( rel.z, -s2.z, s2.z, MinZ, MaxZ );

			if ( !string.IsNullOrEmpty( LabelX ) )
			{
				KalimbaPd.SendFloat( CurrentX, LabelX );
			}
			if ( !string.IsNullOrEmpty( LabelZ ) )
			{
				KalimbaPd.SendFloat( CurrentZ, LabelZ );
			}
		}
	}

	private Vector3 GetTargetPosition()
	{
		return AudioListenerHelper.Position;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireCube( transform.position, Size );
	}
}
