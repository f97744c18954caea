/*
 * Sends Pd enter and exit bangs when the local player, or an object carrying an audio listener
 * position, passes through this trigger.
 */
using UnityEngine;

public class AudioTrigger : MonoBehaviour
{
	public string EnterEventName;
	public string ExitEventName;

	/// <summary>
	/// Guards against sending enter twice in a row, or exit without a prior enter.
	/// </summary>
	private bool isTriggered = false;

	private bool IsValidOther( Collider other )
	{
		return other != null && other.gameObject != null && ( other.gameObject.GetComponentInParent<LocalControlled>() != null || other.gameObject.GetComponentInParent<AudioListenerPosition>() != null );
	}

	private void Enter()
	{
		if ( isTriggered )
		{
			return;
		}
		KalimbaPd.SendBangToReceiver( EnterEventName );
		isTriggered = true;
	}

	private void Exit()
	{
		if ( !isTriggered )
		{
			return;
		}
		KalimbaPd.SendBangToReceiver( ExitEventName );
		isTriggered = false;
	}

	private void OnTriggerEnter( Collider other)
	{
		if (!string.IsNullOrEmpty( EnterEventName ) && IsValidOther( other ) )
		{
			Enter();
		}
	}

	/// <summary>
	/// Lets an object already inside count as entering, for example after re-enabling. It does not
	/// check `EnterEventName`.
	/// </summary>
	private void OnTriggerStay( Collider other )
	{
		if ( !isTriggered && IsValidOther( other ) )
		{
			Enter();
		}
	}

	private void OnTriggerExit( Collider other)
	{
		if ( !string.IsNullOrEmpty( ExitEventName ) && IsValidOther( other ) )
		{
			Exit();
		}
	}

	/// <summary>
	/// Sends the pending exit on teardown, so Pd is not left in the entered state.
	/// </summary>
	void OnDestroy()
	{
		if ( !string.IsNullOrEmpty( ExitEventName ) && isTriggered)
		{
			Exit();
		}
	}

	void OnDisable()
	{
		if ( !string.IsNullOrEmpty( ExitEventName ) && isTriggered )
		{
			Exit();
		}
	}
}
