/*
 * Destroys its GameObject once its particle systems have first emitted and then all emptied. Start
 * runs two waits, checking once per frame, then schedules destruction after Timeout seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DeleteOnNoParticles : MonoBehaviour {

	public ParticleSystem ParticleSystem;
    public List<ParticleSystem> MoreParticleSystems;

    public float Timeout;



    void Awake()
    {
        // Falls back to the first ParticleSystem on this object or its children.
        if (ParticleSystem == null)
        {
            ParticleSystem = gameObject.GetComponentInChildren<ParticleSystem>();
        }
    }

    IEnumerator Start()
    {
        var isWaiting = true;
        // Ends as soon as any watched system has particles; if none ever emits, the coroutine
        // waits forever and nothing is destroyed.
        while (isWaiting)
        {
            yield return null;
            if (ParticleSystem != null && ParticleSystem.particleCount > 0)
            {
                isWaiting = false;
            }
            if (MoreParticleSystems != null && MoreParticleSystems.Count > 0)
            {
                foreach (ParticleSystem item in MoreParticleSystems)
                {
                    if (item != null && item.particleCount > 0)
                        isWaiting = false;
                }
            }
        }
        isWaiting = true;
        while (isWaiting)
        {
            yield return null;
            // Set to true when any system still holds particles; the loop ends on the first frame
            // it stays false.
            var allParticlesGone = false;

            if (ParticleSystem != null && ParticleSystem.particleCount > 0)
            {
                allParticlesGone = true;
            }

            if (MoreParticleSystems != null && MoreParticleSystems.Count > 0)
            {
                foreach (ParticleSystem item in MoreParticleSystems)
                {
                    if (item != null && item.particleCount > 0)
                        allParticlesGone = true;
                }
            }


            if (!allParticlesGone)
            {
                isWaiting = false;
            }
        }

        Destroy(this.gameObject, Timeout);
    }

	
}
