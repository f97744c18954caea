/*
 * Tracks how long the player has been hidden in grass and streams a smoothed version of that time
 * to Pd every frame. Entering grass stores the start time and sends the hide bang. Leaving sends
 * the unhide bang, after which the streamed value eases back toward zero.
 */
using UnityEngine;

public class AudioPlayerHidden : MonoBehaviour
{
	// ---------------------------------------------------------------
	// public

	public string BangHide;
	public string BangUnHide;
	public string LabelHideTime;


	public float CurrentHiddenSince;
	public float CurrentHideTime;
	public bool CurrentIsHidden;

	// ---------------------------------------------------------------
	// implementation

	private void Update()
	{
		// Uses real time, so the count does not depend on the game's time scale.
		float t = CurrentIsHidden ? ( Time.realtimeSinceStartup - CurrentHiddenSince ) : 0.0f;
		// Moves 10% of the way each frame. For example, a jump of the target from 0 to 10 yields
		// 1, then 1.9.
		CurrentHideTime = Mathf.Lerp( CurrentHideTime, t, 0.1f );
		KalimbaPd.SendFloat( CurrentHideTime, LabelHideTime );
	}

	// ---------------------------------------------------------------
	// event handler

	private void OnEnterGrass()
	{
		Hide();
	}

	private void OnExitGrass()
	{
		UnHide();
	}

	// ---------------------------------------------------------------
	// private

	private void Hide()
	{
		CurrentHiddenSince = Time.realtimeSinceStartup;
		KalimbaPd.SendBangToReceiver( BangHide );
		CurrentIsHidden = true;
	}

	private void UnHide()
	{
		KalimbaPd.SendBangToReceiver( BangUnHide );
		CurrentIsHidden = false;
	}
}
