// Stand-in for Kalimba, the Pure Data audio layer for Unity: KalimbaPd and its backends. Only the
// members the client calls. KalimbaPd hands each call to the backend chosen by Init: the no-op
// backend (NOP) drops everything, the libpd backend (LIBPD4UNITY) drives LibPDBinding.LibPD,
// which here runs no Pd engine (see its stand-in). Calls before Init, or after DeInit, have no
// backend and are dropped.
using UnityEngine;

public static class KalimbaPd
{
	public enum ImplType
	{
		NOP,
		LIBPD4UNITY,
	}

	private static IKalimbaPdImpl impl;

	/// <summary>
	/// Starts the backend of the given type with that many output channels; a backend already
	/// running is stopped first.
	/// </summary>
	public static void Init( ImplType type, int channels )
	{
		DeInit();
		impl = type == ImplType.LIBPD4UNITY ? (IKalimbaPdImpl)new KalimbaPdImplLibPd4Unity( channels ) : new KalimbaPdImplNop();
		impl.Init();
	}

	public static void DeInit()
	{
		if ( impl != null )
		{
			impl.DeInit();
			impl = null;
		}
	}

	/// <summary>
	/// Opens the patch baseName in the folder pathName under StreamingAssets ("" for StreamingAssets
	/// itself).
	/// </summary>
	public static void OpenFile( string baseName, string pathName )
	{
		if ( impl != null )
		{
			impl.OpenFile( baseName, pathName );
		}
	}

	public static void SendFloat( float val, string receiver )
	{
		if ( impl != null )
		{
			impl.SendFloat( val, receiver );
		}
	}

	public static void SendBangToReceiver( string receiver )
	{
		if ( impl != null )
		{
			impl.SendBangToReceiver( receiver );
		}
	}
}

/// <summary>
/// A Pure Data backend behind KalimbaPd.
/// </summary>
public interface IKalimbaPdImpl
{
	void Init();
	void DeInit();
	void OpenFile( string baseName, string pathName );
	void SendFloat( float val, string receiver );
	void SendBangToReceiver( string receiver );
}
