/*
 * Ties a pooled effect to this component's lifetime. At start it takes a copy of GameobjectOnStart
 * from UKObjectRecycler and places it with a random rotation and added scale. On destroy it either
 * spawns GameobjectOnDestroy with a matching transform and hands it to DepositObject with
 * DestroyDelay, or stops the start effect's particles from looping. The radius can arrive before
 * or after Start, so it is stored and applied by whichever of the two runs second.
 */
using System;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using UnityEngine;
using PrilaRia;

public class SpawnOnState : MonoBehaviour {
	
	public GameObject GameobjectOnStart;
	public GameObject GameobjectOnDestroy;
	public float DestroyDelay = 1f;
	public bool SyncPosition = true;
	public bool SyncRotation;
	public Vector3 RandomRotation = new Vector3(0, 360, 0);
	public Vector3 RandomScale = new Vector3(0.25f, 1f, 0.25f);
	public bool StopParticle;
	public bool ScaleByRadius = false;
	public float ScaleFactor = 1.0f;
	
	GameObject gameobjectOnStart;
	GameObject gameobjectOnDestroy;
	bool hasStaticRadius;
	float staticRadius;
	// Use this for initialization
	void Start () {
		gameobjectOnStart = UKObjectRecycler.Instance.GetObject(this.GameobjectOnStart);

		if (SyncPosition) {
			gameobjectOnStart.transform.position = this.transform.position;
		}
		if (SyncRotation) {
			gameobjectOnStart.transform.rotation = this.transform.rotation;
		} else {
			// Every axis gets the same random fraction, so with the default (0, 360, 0) only the
			// yaw varies, between 0 and 360 degrees.
			gameobjectOnStart.transform.rotation = Quaternion.Euler(RandomRotation * UnityEngine.Random.value);
		}

		// This adds to the existing scale; with the default (0.25, 1, 0.25), height grows by up to
		// 1 and width by up to 0.25.
		gameobjectOnStart.transform.localScale += RandomScale * UnityEngine.Random.value;

		if (hasStaticRadius) {
			ApplyRadiusScale();
		}
	}

	private void ApplyRadiusScale()
	{
		for (int i = 0; i < gameobjectOnStart.transform.childCount; i++)
		{
			// This sets the scale rather than multiplying it: a radius of 2 with ScaleFactor 1
			// gives each child a scale of (2, 2, 2).
			gameobjectOnStart.transform.GetChild(i).localScale = Vector3.one * ScaleFactor * staticRadius;
		}
	}

	/// <summary>
	/// Receives the SendMessage from StaticManager.SpawnStatic and scales the children of the
	/// spawned copy of GameobjectOnStart.
	/// </summary>
	void OnSpawnStatic(Static info)
    {
        if (ScaleByRadius)
        {
            staticRadius = info.Radius;
            hasStaticRadius = true;
            if (gameobjectOnStart)
            {
                ApplyRadiusScale();
            }
        }
    }
	
	void OnDestroy() {
		if(GameobjectOnDestroy) {
			gameobjectOnDestroy = UKObjectRecycler.Instance.GetObject (this.GameobjectOnDestroy);
			if (SyncPosition) {
				gameobjectOnDestroy.transform.position = this.transform.position;
			}

			if (SyncRotation) {
				gameobjectOnDestroy.transform.rotation = this.transform.rotation;
			} else {
				if (gameobjectOnStart) {
					gameobjectOnDestroy.transform.rotation = gameobjectOnStart.transform.rotation;
				}
			}
			if (gameobjectOnStart) {
				gameobjectOnDestroy.transform.localScale = gameobjectOnStart.transform.localScale;
			}

			UKObjectRecycler.DepositObject(gameobjectOnDestroy, DestroyDelay, true);

			// The start effect is destroyed rather than returned to the recycler.
			if (gameobjectOnStart != null) {
				GameObject.Destroy(gameobjectOnStart, 0f);
			}
		} else if (StopParticle) {
			foreach (ParticleSystem particle in gameobjectOnStart.GetComponentsInChildren<ParticleSystem>()) {
				particle.loop = false;
			}
		}
	}
}
