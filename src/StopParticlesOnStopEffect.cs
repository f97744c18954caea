/*
 * On a StopEffect message, such as the one StatusVfxManager broadcasts, stops the main and extra
 * particle systems. Emission is turned off and looping is cleared, each under its own switch, so a
 * system with looping cleared ends after its current cycle.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 0618

public class StopParticlesOnStopEffect : MonoBehaviour {
	public ParticleSystem ParticleSystem;
    public List<ParticleSystem> MoreParticleSystems;
    public bool StopEmission = true;
    public bool StopLoop = true;

	void Awake() {
		if (ParticleSystem == null) {
			ParticleSystem = gameObject.GetComponentInChildren<ParticleSystem>();
		}
	}

	/// <summary>
	/// This method is private but still reached by SendMessage and BroadcastMessage, which look
	/// methods up by name.
	/// </summary>
	void StopEffect () {
		StopParticle(ParticleSystem);
		if (MoreParticleSystems != null && MoreParticleSystems.Count > 0) {
			foreach (var p in MoreParticleSystems) {
				StopParticle (p);
			}
		}
	}

    public void StopParticle(ParticleSystem p)
    {
        // Null entries, including an unset main system, are skipped.
        if (p == null)
            return;
        if (StopEmission)
        {
            var emission = p.emission;
            emission.enabled = false;
        }
        if (StopLoop)
        {
            p.loop = false;
        }
    }
}
