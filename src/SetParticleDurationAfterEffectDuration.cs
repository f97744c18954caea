/*
 * Sets each listed particle system's start lifetime to the effect duration plus a fixed extra; a
 * duration of 2 with 0.5 extra gives 2.5 seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class SetParticleDurationAfterEffectDuration : MonoBehaviour
{
    public List<ParticleSystem> ParticleSystems;
    public float AdditionalDuration;

    public void SetParameter(VfxManager.EffectParameter param)
    {
        // A null or empty list leaves every particle system as it is.
        if (ParticleSystems != null && ParticleSystems.Count > 0)
            foreach (var particle in ParticleSystems)
            {
                particle.startLifetime = param.Duration + AdditionalDuration;
            }
    }
}
