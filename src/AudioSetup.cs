/*
 * Starts the Pd audio engine once per run and shuts it down on quit. The implementation can be
 * switched to the no-op type by the `--no-pd` argument or in the editor.
 */
using System;
using UnityEngine;

public class AudioSetup : MonoBehaviour
{
	public string PatchName = "dasTal_audio.pd";
	public bool DisableLibPd4UnityInEditor = true;
	public KalimbaPd.ImplType Type = KalimbaPd.ImplType.LIBPD4UNITY;
	public int Channels = 2;

	/// <summary>
	/// Static, so only the first instance to run `Start` initialises Pd. Later instances skip it
	/// until quit resets the flag.
	/// </summary>
	private static bool isPdInitialized = false;
	public bool IsDebugging = false;

	void Start()
	{
		if( UKCommandLineHelper.HasParameter( Environment.GetCommandLineArgs(), "--no-pd" ) )
		{
			Type = KalimbaPd.ImplType.NOP;
		}

		// The editor check runs after the command-line check, and either can force the no-op type
		// before init.
		if ( Application.isEditor && DisableLibPd4UnityInEditor && Type == KalimbaPd.ImplType.LIBPD4UNITY )
		{
			Type = KalimbaPd.ImplType.NOP;
		}

		if ( !isPdInitialized )
		{
			isPdInitialized = true;

			KalimbaPd.Init( Type, Channels );
			KalimbaPd.OpenFile( PatchName, "" );
			KalimbaPd.SendBangToReceiver( "loadbang" );
		}
	}

	void OnApplicationQuit()
	{
		if ( isPdInitialized )
		{
			isPdInitialized = false;
			KalimbaPd.DeInit();
		}
	}
}
