/*
 * Switches the shared snapshot fader to `OverrideSnapshot` while the locally controlled body is
 * hidden, and back when it is not or no body exists. `SetOverride` acts only when the state
 * changes, so the fader is not called every frame.
 */
using TalGameCommon.Data;
using UnityEngine;
using UnityEngine.Audio;

[ RequireComponent( typeof( LocalControlled ) ) ]
public class AudioMixerOverrideIfHidden : MonoBehaviour
{
	public AudioMixerSnapshot OverrideSnapshot;
	private LocalControlled	localControlled;
	/// <summary>
	/// Starts false, so nothing is sent until the body first becomes hidden.
	/// </summary>
	private bool lastOverrideActive;

	private void Awake()
	{
		localControlled = GetComponent< LocalControlled >();
	}

	private void Update()
	{
		if ( OverrideSnapshot == null )
		{
			return;
		}

		Body body = localControlled != null ? localControlled.GetBody() : null;
		if ( body == null )
		{
			SetOverride( false );
			return;
		}

		SetOverride( body.IsHidden );
	}

	/// <summary>
	/// When the fader singleton is missing, the new state is still recorded, so that change is
	/// never sent later.
	/// </summary>
	private void SetOverride( bool overrideActive )
	{
		if( overrideActive != lastOverrideActive )
		{
			lastOverrideActive = overrideActive;
			if ( AudioMixerSnapshotFader.Instance != null )
			{
				if ( overrideActive )
				{
					AudioMixerSnapshotFader.Instance.OverrideSnapshot( OverrideSnapshot );
				}
				else
				{
					AudioMixerSnapshotFader.Instance.RemoveOverrideSnapshot();
				}
			}
		}
	}
}
