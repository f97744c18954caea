/*
 * Turns off emission on a particle system and any extra ones when OnImpact arrives, such as the
 * message EffectTestProjectile broadcasts. Particles already emitted live out their lifetime.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 0618

public class StopParticlesOnImpact : MonoBehaviour {
	public ParticleSystem ParticleSystem;
	public List<ParticleSystem> MoreParticleSystems;

	void Awake() {
		if (ParticleSystem == null) {
			// With none assigned, the first ParticleSystem on this object or its children is used.
			ParticleSystem = gameObject.GetComponentInChildren<ParticleSystem>();
		}
	}

	public void OnImpact () {
		if (ParticleSystem != null) {
			var emission = ParticleSystem.emission;
			emission.enabled = false;
		}
		if (MoreParticleSystems != null && MoreParticleSystems.Count > 0) {
			foreach (var p in MoreParticleSystems) {
				if (p != null) {
					var emission = p.emission;
					emission.enabled = false;
				}
			}
		}
	}
}
