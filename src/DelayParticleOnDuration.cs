/*
 * Sets the start delay of every listed particle system to an effect parameter's duration; a null
 * or empty list does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class DelayParticleOnDuration : MonoBehaviour {
  public List<ParticleSystem> ParticleSystems;

  public void SetParameter(VfxManager.EffectParameter param) {
    if (ParticleSystems != null && ParticleSystems.Count > 0) {
      foreach (var ps in ParticleSystems) {
        ps.startDelay = param.Duration;
      }
    }
  }
}
