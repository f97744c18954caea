/*
 * Runs libpd on the audio thread and spreads its interleaved output into one static ring buffer
 * per Pd channel, which other components such as `PureDataAudioChannel` read. Buffers are created
 * the first time Pd is ready. Processing pauses while the app is unfocused or paused, and the
 * chosen channels can also go straight to this source's output.
 */
using LibPDBinding; 
using System;
using System.Collections.Generic;
using UnityEngine;

public class PureDataFilterRead : MonoBehaviour      
{
	/// <summary>
	/// Shared by every reader. There is one queue per Pd channel in Pd's order, and it is cleared
	/// when this component is destroyed.
	/// </summary>
	public static volatile List< RingBufferQueue< float > > buffers = new List< RingBufferQueue< float > >();
	public static float[] dataSum = new float[]{ };
	private bool focused = true;
	/// <summary>
	/// -1 means the side is not fed directly. Otherwise it is the Pd channel written to the left or
	/// right slot.
	/// </summary>
	public volatile int Channel0 = -1;
	public volatile int Channel1 = -1;

    public bool IsAudioPlayingInBackground = false;

	public void Initialize()
	{
	}		

	void OnDestroy() 
	{
		buffers.Clear();
	}

	void OnApplicationFocus( bool focus )
	{
		// The editor and the background setting keep audio running without focus.
		focused = focus || Application.isEditor || IsAudioPlayingInBackground;
	}

	bool paused = false;
	void OnApplicationPause( bool pause )
	{
		paused = pause;
	}

	private bool IsPdReady()
	{
		return KalimbaPdImplLibPd4Unity.Instance != null && KalimbaPdImplLibPd4Unity.Instance.IsReady;
	}

	float[] pdBuffer;
	float[] pdBufferZeroFilled;
	private void OnAudioFilterRead( float[] data, int sourceChannels )
	{
		bool ready = IsPdReady();
		// Runs once, on the first callback after Pd reports ready, because `pdBuffer` stays set
		// afterwards.
		if ( ready && pdBuffer == null)
		{
			int bufferSize = KalimbaPdImplLibPd4Unity.Instance.BufferSize;
			int channels = KalimbaPdImplLibPd4Unity.Instance.Channels;
			int ticks = KalimbaPdImplLibPd4Unity.Instance.Ticks;
			for ( int i = 0; i < channels; i++ )
			{
				// Each queue holds three buffers' worth, giving readers slack between callbacks.
				buffers.Add( new RingBufferQueue< float >( bufferSize * 3) );
			}
            
			int l = bufferSize * channels;
			pdBuffer = new float[l];
			pdBufferZeroFilled = new float[l];
			for ( int j = 0; j < pdBufferZeroFilled.Length; ++j )
			{
				pdBufferZeroFilled[ j ] = 0.0f;
			}            
		}

		if ( ready && focused && !paused )
		{			
			int bufferSize = KalimbaPdImplLibPd4Unity.Instance.BufferSize;
			int channels = KalimbaPdImplLibPd4Unity.Instance.Channels;
			int ticks = KalimbaPdImplLibPd4Unity.Instance.Ticks;
				
			// Clears the buffer before processing, since it serves as both input and output.
			Array.Copy( pdBufferZeroFilled, pdBuffer, pdBufferZeroFilled.Length );
			LibPD.Process( ticks, pdBuffer, pdBuffer );
            
			// Deinterleaves by index. With two channels, index 5 is channel 1. Samples are dropped
			// when a queue is full.
			for ( int j = 0; j < pdBuffer.Length; j++ )
			{
				int c = j % channels;
				if ( buffers[ c ].CountFree > 0 )
				{
					buffers[ c ].Enqueue( pdBuffer[ j ] );
				}
			}
            
			// Frame `i` of Pd's output goes to frame `i` of `data`. For example, index 5 with two
			// channels is channel 1 at frame 2.
			if ( Channel0 >= 0 || Channel1 >= 0 )
			{
				for ( int j = 0; j < pdBuffer.Length; j++ )
				{
					int c = j % channels;
					int i = j / channels;
					if ( c == Channel0 )
					{
						data[ i * 2 ] = pdBuffer[ j ];
					}
					if ( c == Channel1 )
					{
						data[ i * 2 + 1 ] = pdBuffer[ j ];
					}
				}
			}
		}

		// With neither side fed directly, the source output is silenced, so Pd audio reaches the
		// speakers only through the ring buffers.
		if ( Channel0 < 0 && Channel1 < 0 )
		{
			if( pdBufferZeroFilled != null )
			{
				Array.Copy( pdBufferZeroFilled, data, data.Length );
			}
		}
		else
		{
			// An unset side is zeroed so that the source's own signal does not leak through.
			if ( Channel0 < 0 )
			{
				for ( int j = 0; j < data.Length; j += 2 )
				{
					data[ j ] = 0.0f;
				}
			}
			else if ( Channel1 < 0 )
			{
				for ( int j = 1; j < data.Length; j += 2 )
				{
					data[ j ] = 0.0f;
				}
			}
		}
	}
}
