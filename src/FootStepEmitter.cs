/*
 * Detects foot plants from the foot's height relative to a named root, then broadcasts a sound
 * built from the terrain underneath and the movement direction. `Start` waits for the root.
 * `Update` runs a two-state height detector, and on each landing `EmitFootstep` reads the ground
 * scanner and body state to pick the sound name.
 */
using System.Collections;
using UnityEngine;

public class FootStepEmitter : UKMonoBehaviour
{
	public enum HeightStateType 
	{ 
		GROUND, 
		CEILING 
	};

	/// <summary>
	/// Hysteresis: a landing counts only after the foot has risen above `CeilingHeight` and then
	/// dropped below `GroundHeight`.
	/// </summary>
	public HeightStateType	 HeightState = HeightStateType.GROUND;

	public float GroundHeight = 0.05f;
	public float CeilingHeight = 0.15f;
	public string FallbackAudioSfxName = "sand";
	public float f = 10.0f;

	public bool EmitAtRootTransform = true;
	public string AudioSfxBase = "sfx_fs_";
	public string AudioSfxSuffixStrafe = "_strafe";
	public string AudioSfxSuffixBack = "_back";
	public string RootTransformName;
	public bool IsRightFootStep = false;

	public float MinY = 0.0f;
	public float MaxY = 0.0f;

	private BodyState bodyState;
	private GroundScanner groundScanner;
	private Transform root;

	/// <summary>
	/// Retries every frame until the named parent exists, since `Update` does nothing without
	/// `root`.
	/// </summary>
	IEnumerator Start()
	{
		GameObject go = null;
		while ( go == null )
		{
			go = gameObject.FindParentByName( RootTransformName );
			yield return null;
		}
		root = go.transform;
		groundScanner = GetComponentInParent< GroundScanner >();

		// Clears the tracked min and max every five seconds, so they reflect recent motion.
		InvokeRepeating( "ResetMinMaxY", 5.0f, 5.0f );
	}

	/// <summary>
	/// `bodyState` is assigned only here, so footsteps are emitted only after this message has
	/// arrived.
	/// </summary>
	void MeshBakerFinished()
	{
		// Rebuild nach Mesh Bake
		root = gameObject.FindParentByName( RootTransformName ).transform;
		groundScanner = GetComponentInParent< GroundScanner >();
		bodyState = GetComponentInParent< BodyState >();
	}

	private void ResetMinMaxY()
	{
		MinY = float.MaxValue;
		MaxY = float.MinValue;
	}

	private void Update()
	{
		if ( root == null )
		{
			return;
		}

		// Height of the foot in the root's local space, so moving the whole body does not count as
		// a step.
		float y = root.InverseTransformPoint( CachedTransform.position ).y;
		MinY = Mathf.Min( MinY, y );
		MaxY = Mathf.Max( MaxY, y );

		// With the defaults, a foot rising to 0.2 and then dropping to 0.04 emits one step.
		if ( y < GroundHeight && HeightState == HeightStateType.CEILING )
		{
			HeightState = HeightStateType.GROUND;
			EmitFootstep( EmitAtRootTransform ? root.position : CachedTransform.position );
		}
		else if ( y > CeilingHeight && HeightState == HeightStateType.GROUND )
		{
			HeightState = HeightStateType.CEILING;
		}
	}

	private void EmitFootstep( Vector3 pos )
	{
		if ( groundScanner == null )
		{
			return;
		}
		if ( bodyState == null ) 
		{
			return;
		}

		bool isRoad = false;
		bool isGrass = false;
		// A road sound, when set, wins over a grass sound because it is applied last.
		AssetTerrain terrain = groundScanner.GetAt( pos, out isRoad, out isGrass );

		string sfx = FallbackAudioSfxName;
		if ( terrain != null )
		{
			sfx = terrain.AudioSfxName;
			if ( isGrass && !string.IsNullOrEmpty( terrain.AudioSfxNameGrass ) )
			{
				sfx = terrain.AudioSfxNameGrass;
			}
			if ( isRoad && !string.IsNullOrEmpty( terrain.AudioSfxNameRoad ) )
			{
				sfx = terrain.AudioSfxNameRoad;
			}
		}

		string s = string.Format( "{0}{1}", AudioSfxBase, sfx );

		// Positive for forward, negative for backward. For example, forward 0.1 and backward 0.6
		// give -0.6.
		float forwardback = bodyState.FactorForward > bodyState.FactorBackward ? bodyState.FactorForward : -bodyState.FactorBackward;
		float maxHoriz = Mathf.Max( bodyState.FactorRight, bodyState.FactorLeft );
		// Strafe needs sideways movement above 0.2 that also outweighs forward or back. Otherwise
		// backward movement beyond 0.2 adds the back suffix.
		if ( !string.IsNullOrEmpty( AudioSfxSuffixStrafe ) && maxHoriz > 0.2f && maxHoriz > Mathf.Abs( forwardback ) )
		{
			s += AudioSfxSuffixStrafe;
		}
		else if ( !string.IsNullOrEmpty( AudioSfxSuffixBack ) && forwardback < -0.2f )
		{
			s += AudioSfxSuffixBack;
		}

		UKMessenger.Broadcast( "audio.play_sound_at", s, pos );
	}

	public void OnDrawGizmosSelected()
	{
		if ( root == null )
		{
			return;
		}
		float y = root.InverseTransformPoint( CachedTransform.position ).y;
		Gizmos.color = Color.magenta;
		Gizmos.DrawLine( CachedTransform.position, CachedTransform.position + Vector3.up * y * f );
	}
}
