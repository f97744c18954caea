// Stand-in for Kalimba's libpd backend: opens libpd audio with the engine's DSP buffer size and
// sample rate, loads patches from StreamingAssets and forwards messages to LibPDBinding.LibPD.
// The audio itself is pulled by PureDataFilterRead on the audio thread through LibPD.Process.
using System.Collections.Generic;
using System.IO;
using LibPDBinding;
using UnityEngine;

public class KalimbaPdImplLibPd4Unity : IKalimbaPdImpl
{
	/// <summary>
	/// The running libpd backend, or null.
	/// </summary>
	public static KalimbaPdImplLibPd4Unity Instance { get; private set; }

	/// <summary>
	/// True once libpd audio is open.
	/// </summary>
	public bool IsReady { get; private set; }

	/// <summary>
	/// Samples per channel in one LibPD.Process call (Ticks Pd blocks).
	/// </summary>
	public int BufferSize { get; private set; }

	public int Channels { get; private set; }

	/// <summary>
	/// Pd blocks per LibPD.Process call.
	/// </summary>
	public int Ticks { get; private set; }

	private readonly List<int> patches = new List<int>();

	public KalimbaPdImplLibPd4Unity( int channels )
	{
		Channels = channels;
	}

	public void Init()
	{
		int bufferLength;
		int numBuffers;
		AudioSettings.GetDSPBufferSize( out bufferLength, out numBuffers );
		// Whole Pd blocks only, e.g. 1024 samples are 16 blocks of 64.
		Ticks = bufferLength / LibPD.BlockSize;
		BufferSize = Ticks * LibPD.BlockSize;

		LibPD.Print += OnPrint;
		if ( LibPD.OpenAudio( Channels, Channels, AudioSettings.outputSampleRate ) != 0 )
		{
			Debug.LogError( "KalimbaPd: failed to open libpd audio" );
			return;
		}
		LibPD.ComputeAudio( true );
		IsReady = true;
		Instance = this;
	}

	public void DeInit()
	{
		foreach ( var patch in patches )
		{
			LibPD.ClosePatch( patch );
		}
		patches.Clear();
		LibPD.Print -= OnPrint;
		LibPD.Release();
		IsReady = false;
		if ( Instance == this )
		{
			Instance = null;
		}
	}

	public void OpenFile( string baseName, string pathName )
	{
		var path = Path.Combine( Path.Combine( Application.streamingAssetsPath, pathName ?? "" ), baseName );
		int handle = LibPD.OpenPatch( path );
		if ( handle < 0 )
		{
			Debug.LogError( string.Format( "KalimbaPd: failed to open patch {0}", path ) );
			return;
		}
		patches.Add( handle );
	}

	public void SendFloat( float val, string receiver )
	{
		LibPD.SendFloat( receiver, val );
	}

	public void SendBangToReceiver( string receiver )
	{
		LibPD.SendBang( receiver );
	}

	private void OnPrint( string text )
	{
		Debug.Log( "pd: " + text );
	}
}
