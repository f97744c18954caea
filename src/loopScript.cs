/*
 * Spawns chosenEffect at this object's pose, destroys it after loopTimeLimit seconds, and repeats
 * endlessly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class loopScript : MonoBehaviour {

	public GameObject chosenEffect;

	private void Start()
	{
		PlayEffect();
	}

	public float loopTimeLimit = 2.0f;

	public void PlayEffect()
	{
		StartCoroutine("EffectLoop");
	}

	IEnumerator EffectLoop()
	{
		GameObject effectPlayer;
		effectPlayer = Instantiate(chosenEffect, transform.position, transform.rotation);
		yield return new WaitForSeconds(loopTimeLimit);
		Destroy(effectPlayer);
		// Each cycle starts a fresh coroutine while this one ends.
		PlayEffect();
	}
}
