/*
 * Sends footstep events to the Pd audio layer, drives the audio mixer's volume parameters and
 * snapshots, and saves the player's volume settings. Each footstep method goes through the same
 * path: a hearing-range check against `player`, then `SendFloodProtectedBang`. The flood tracker
 * decides whether the bang reaches `KalimbaPd`. On `Start`, the saved or default config is loaded
 * and applied to the mixer. Later calls to `ApplyVolumeConfig` and `SaveCustom` are left to the
 * caller.
 */
using DarkTonic.MasterAudio;
using TalGameCommon.Data;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The flood tracker fetched in `Awake` must be on the same object, so the component is required
/// here.
/// </summary>
[ RequireComponent( typeof( FloodProtectedEventTracker ) ) ]
public class AudioManager : UKUnitySingletonManuallyCreated<AudioManager>
{
	public Transform player;
	public float hearingRange;

	/// <summary>
	/// Set in `Awake`. `SendFloodProtectedBang` depends on it being there.
	/// </summary>
	private FloodProtectedEventTracker floodProtection;

	public AudioMixer Mixer;
	public AnimationCurve MixerVolumeRangeCurve;
	public Vector2 MixerVolumeRange = new Vector2( -80.0f, -10.0f );
	public string ParamNameMusicVolume = "musicVol";
	public string ParamNameAmbienceVolume = "ambienceVol";
	public string ParamNameSoundVolume = "sfxVol";
	public string ParamNameCombatVolume = "combatVol";
	public string ParamNameVoiceVolume = "voiceChatVol";

	private readonly float DefaultVolume = 1.0f;

	protected override void Awake()
	{
		base.Awake();

		floodProtection = GetComponent<FloodProtectedEventTracker>();
	}

	/// <summary>
	/// The bang is sent only when the tracker lets this event name through, so bursts of the same
	/// event are thinned out.
	/// </summary>
	private void SendFloodProtectedBang( string eventName )
	{
		if( floodProtection.TryToEmit( eventName ) )
		{
			KalimbaPd.SendBangToReceiver( eventName );
		}
	}

	/// <summary>
	/// Nothing is sent when no player is assigned or when the step is farther than `hearingRange`.
	/// The postfix is appended to the event name unchanged.
	/// </summary>
	public void NotifyFootstepGeneric( Vector3 pos, string postfix )
	{
		if( player != null && Vector3.Distance( player.position, pos ) <= hearingRange )
		{
			SendFloodProtectedBang( "footstep_generic" + postfix );
		}
	}

	public void NotifyFootstepStone( Vector3 pos, string postfix )
	{
		if( player != null && Vector3.Distance( player.position, pos ) <= hearingRange )
		{
			SendFloodProtectedBang( "footstep_stone" + postfix );
		}
	}

	public void NotifyFootstepGrass( Vector3 pos, string postfix )
	{
		if( player != null && Vector3.Distance( player.position, pos ) <= hearingRange )
		{
			SendFloodProtectedBang( "footstep_grass" + postfix );
		}
	}

	/// <summary>
	/// Shapes the linear 0..1 volume through the curve, then maps it onto the mixer range. With the
	/// default range, the ends of that input land at -80 and -10.
	/// </summary>
	private float MapIntoVolume( float f )
	{
		return UKMathHelper.MapIntoRange( MixerVolumeRangeCurve.Evaluate( f ), 0.0f, 1.0f, MixerVolumeRange.x, MixerVolumeRange.y );
	}

	/// <summary>
	/// Each group's level is multiplied by master before mapping. For example, master 0.5 and music
	/// 0.8 give 0.4 for the music parameter.
	/// </summary>
	public void ApplyVolumeConfig( AudioWindowManager.AudioConfig config )
	{
		Mixer.SetFloat( ParamNameAmbienceVolume, MapIntoVolume( config.effective_master * config.effective_ambience ) );
		Mixer.SetFloat( ParamNameMusicVolume, MapIntoVolume( config.effective_master * config.effective_music ) );
		Mixer.SetFloat( ParamNameCombatVolume, MapIntoVolume( config.effective_master * config.effective_combat ) );
		Mixer.SetFloat( ParamNameSoundVolume, MapIntoVolume( config.effective_master * config.effective_sound ) );
		Mixer.SetFloat( ParamNameVoiceVolume, MapIntoVolume( config.effective_master * config.effective_voice ) );
	}

	/// <summary>
	/// Fades fully to the named snapshot over 0.1 seconds.
	/// </summary>
	public void MixerTransitionTo( string name )
	{
		Mixer.TransitionToSnapshots( new AudioMixerSnapshot[] { Mixer.FindSnapshot( name ) }, new float[] { 1.0f }, 0.1f );
	}

	/// <summary>
	/// Uses the stored file when it exists. Otherwise every channel starts at `DefaultVolume`
	/// (1.0).
	/// </summary>
	public AudioWindowManager.AudioConfig LoadCustom()
	{
		IStorage storage = Storage.Instance;
		string filename = "audio.config";
		if( storage.Exists( filename ) )
		{
			return Data.Deserialize<AudioWindowManager.AudioConfig>( storage.LoadBinary( filename ) );
		}
		else
		{
			return new AudioWindowManager.AudioConfig
			{
				master = DefaultVolume,
				music = DefaultVolume,
				sound = DefaultVolume,
				voice = DefaultVolume,
				combat = DefaultVolume,
				ambience = DefaultVolume,
			};
		}
	}

	/// <summary>
	/// Writes to the same file name that `LoadCustom` reads, so saved settings are picked up on the
	/// next start.
	/// </summary>
	public void SaveCustom( AudioWindowManager.AudioConfig Config )
	{
		IStorage storage = Storage.Instance;
		string filename = "audio.config";
		storage.SaveBinary( filename, Data.Serialize< AudioWindowManager.AudioConfig >( Config ) );
	}

	void Start()
	{
		// variante: lade vorher gespeicherte Werte und setze diese
		AudioWindowManager.AudioConfig temp = LoadCustom();
		// Values only reach the mixer through this call. Loading alone changes nothing audible.
		ApplyVolumeConfig( temp );
	}
}
