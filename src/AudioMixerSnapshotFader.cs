using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioMixerSnapshotFader : UKUnitySingletonManuallyCreated<AudioMixerSnapshotFader>
{
	public AudioMixer Mixer;
	public float FadeTime;
	public AudioMixerSnapshot DefaultSnapshot;
	private AudioMixerSnapshot overrideSnapShot = null;

	public void OverrideSnapshot( AudioMixerSnapshot snapshot )
	{
		Debug.LogFormat( "override mixer: {0}", snapshot.name );
		overrideSnapShot = snapshot;
		Mixer.TransitionToSnapshots( new AudioMixerSnapshot[] { overrideSnapShot }, new float[] { 1.0f }, FadeTime );
	}

	public void RemoveOverrideSnapshot()
	{
		Debug.Log( "default mixer" );
		overrideSnapShot = null;
		Mixer.TransitionToSnapshots( new AudioMixerSnapshot[] { DefaultSnapshot }, new float[] { 1.0f }, FadeTime );
	}

	public void Start()
	{
		// A new duck request stops the running one, so the most recent duck decides when the
		// default returns.
		UKMessenger.AddListener( "audio.duck_to_snapshot", gameObject, ( string snapshot, float duration ) =>
		{
			StopAllCoroutines();
			StartCoroutine( CoFadeToSnapshot( snapshot, duration ) );		
		} );
	}

	/// <summary>
	/// Fades to the named snapshot, holds it for duration seconds, then fades back to the override
	/// snapshot if one is set, else to whatever DefaultSnapshot is at that moment.
	/// </summary>
	private IEnumerator CoFadeToSnapshot( string snaptshot, float duration )
	{
		AudioMixerSnapshot snap = Mixer.FindSnapshot( snaptshot );
		Mixer.TransitionToSnapshots( new AudioMixerSnapshot[] { snap }, new float[] { 1.0f }, FadeTime );
		yield return new WaitForSeconds( duration );
		AudioMixerSnapshot back = overrideSnapShot != null ? overrideSnapShot : DefaultSnapshot;
		Mixer.TransitionToSnapshots( new AudioMixerSnapshot[] { back }, new float[] { 1.0f }, FadeTime );
	}

	/// <summary>
	/// Later resets, and duck endings with no override set, return to this snapshot.
	/// </summary>
	public void FadeAndSetDefaultSnapshot( AudioMixerSnapshot snapshot )
	{
		Debug.LogFormat( "set new default mixer: {0}", snapshot.name );
		DefaultSnapshot = snapshot;
		Mixer.TransitionToSnapshots( new AudioMixerSnapshot[] { snapshot }, new float[] { 1.0f }, FadeTime );
	}
}
