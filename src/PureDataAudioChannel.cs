/*
 * Plays two Pd output channels through a Unity `AudioSource` by filling its filter buffer from the
 * shared ring buffers of `PureDataFilterRead`. `Update` copies the source volume for the audio
 * thread and can also send it to Pd.
 */
using UnityEngine;

public class PureDataAudioChannel : MonoBehaviour
{
	public int Channel0;
	public int Channel1;
	public bool IsLooping;
	public bool PlayOnStart;
	public string VolumeChannel0Label;
	public string VolumeChannel1Label;
	
	private AudioSource soundSource;
	/// <summary>
	/// Written on the main thread in `Update` and read in `OnAudioFilterRead` on the audio thread.
	/// </summary>
	private volatile float volumeChannel0;
	private volatile float volumeChannel1;
	private AudioListener listener;
	private bool destroyClipLater;

	public bool IsSendingVolumesToPd = false;
	public bool IsUsingSourceVolume = false;

	void Start()
	{
		soundSource = gameObject.GetComponent< AudioSource >();
		if ( soundSource == null )
		{
			soundSource = gameObject.AddComponent< AudioSource >();
		}

		// a clip is required to make this work...
		if( soundSource.clip == null )
		{
			// The source needs a playing clip for the filter callback to run, so a short created
			// clip stands in when none is set and is destroyed with the component.
			destroyClipLater = true;
			soundSource.clip = AudioClip.Create( "pdChannel", 128, 2, AudioSettings.outputSampleRate, false );
			soundSource.volume = 1.0f;
			soundSource.pitch = 1.0f;
			soundSource.priority = 128;
			soundSource.spatialBlend = 0.0f;
			soundSource.loop = IsLooping;
			soundSource.rolloffMode = AudioRolloffMode.Linear;
        }

		if( PlayOnStart )
		{
			soundSource.Play();
		}
	}

	private void Update()
	{
        // Both channels take the source's single volume.
        float value = soundSource.volume;
		volumeChannel0 = value;
		volumeChannel1 = value;

		if( IsSendingVolumesToPd )
		{
			if ( !string.IsNullOrEmpty( VolumeChannel0Label ) )
			{
				KalimbaPd.SendFloat( volumeChannel0, VolumeChannel0Label );
			}
			if ( !string.IsNullOrEmpty( VolumeChannel1Label ) )
			{
				KalimbaPd.SendFloat( volumeChannel1, VolumeChannel1Label );
			}
		}
	}

	/// <summary>
	/// Only a clip created in `Start` is destroyed. A clip that was already assigned is left alone.
	/// </summary>
	private void OnDestroy()
	{
		if( destroyClipLater )
		{
			Destroy( soundSource.clip );
		}
	}

    /// <summary>
    /// Skips a channel whose index is outside the shared buffer list, which stays empty until Pd
    /// has produced audio.
    /// </summary>
    private void OnAudioFilterRead( float[] data, int channels )
	{
		if ( Channel0 >= 0 && Channel0 < PureDataFilterRead.buffers.Count )
		{
			float volume = IsUsingSourceVolume ? volumeChannel0 : 1.0f;
			RingBufferQueue< float > buffer = PureDataFilterRead.buffers[ Channel0 ];
			// Takes no more samples than the buffer holds or the callback has frames. For example,
			// 300 queued and 1024 floats over two channels gives 300.
			int count = Mathf.Min( buffer.CountQueued, data.Length / channels );
			for( int i = 0; i < count; i++ )
			{
				// Writes every second float from index 0, the first slot of each frame when output
				// has two channels. The second channel fills the odd slots.
				data[ i * 2 ] = buffer.Dequeue() * volume;
			}
		}

		if ( Channel1 >= 0 && Channel1 < PureDataFilterRead.buffers.Count )
		{
			float volume = IsUsingSourceVolume ? volumeChannel1 : 1.0f;
			RingBufferQueue< float > buffer = PureDataFilterRead.buffers[ Channel1 ];
			int count = Mathf.Min( buffer.CountQueued, data.Length / channels );
			for ( int i = 0; i < count; i++ )
			{
				data[ i * 2 + 1] = buffer.Dequeue() * volume;
			}
		}
	}
}
