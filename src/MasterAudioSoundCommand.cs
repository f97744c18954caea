/*
 * Wraps a positional MasterAudio sound as a command that reports executing, finished or canceled.
 * Completion comes from the sound's finished event. Canceling fades the sound out and unhooks that
 * event.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class MasterAudioSoundCommand : IUKCommand
{
	private string name;
	private Vector3 pos;

	private PlaySoundResult soundResult;
	private float cancelFadeTime;
	private bool executing;
	private bool finished;
	private bool canceled;

	public MasterAudioSoundCommand( string name, Vector3 pos, float cancelFadeTime = 0.2f )
	{
		this.name = name;
		this.pos = pos;
		this.cancelFadeTime = cancelFadeTime;
		executing = false;
		finished = false;
		canceled = false;
	}

	/// <summary>
	/// A second call while executing is ignored. If no variation played, the command stays
	/// executing, because no finish event can arrive.
	/// </summary>
	public void Execute()
	{
		if ( executing )
		{
			return;
		}
		soundResult = MasterAudio.PlaySound3DAtVector3( name, pos );
		if ( soundResult != null && soundResult.ActingVariation != null )
		{
			soundResult.ActingVariation.SoundFinished += ActingVariation_SoundFinished;
		}
		finished = false;
		executing = true;
		canceled = false;
	}

	/// <summary>
	/// Raised by the playing variation when it ends, and marks a successful finish.
	/// </summary>
	private void ActingVariation_SoundFinished()
	{
		finished = true;
		executing = false;
		canceled = false;
	}

	/// <summary>
	/// Canceling after a finish, or twice, does nothing. Unhooking first means the fade's end is
	/// not reported as success.
	/// </summary>
	public void Cancel()
	{
		if ( canceled || finished )
		{
			return;
		}
		if ( soundResult != null && soundResult.ActingVariation != null )
		{
			soundResult.ActingVariation.FadeOutNow( cancelFadeTime );
			soundResult.ActingVariation.SoundFinished -= ActingVariation_SoundFinished;
		}
		soundResult = null;
		executing = false;
		finished = false;
		canceled = true;
	}

	public void Step()
	{
	}

	public bool IsExecuting()
	{
		return executing;
	}

	public bool IsFinishedSuccessful()
	{
		return finished;
	}

	/// <summary>
	/// Cancellation is reported through the error state.
	/// </summary>
	public bool IsFinishedError()
	{
		return canceled;
	}
}
