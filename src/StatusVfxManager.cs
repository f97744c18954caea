/*
 * Plays an appear effect at start. When asked to go away, it either plays a disappear effect,
 * enables listed behaviours and removes the status object after a delay, or destroys the whole
 * object at once. It can also broadcast StopEffect, which StopParticlesOnStopEffect receives.
 */
using UnityEngine;
using System.Collections;

public class StatusVfxManager : MonoBehaviour 
{
	public ParticleSystem m_psAppearVfx;
	public ParticleSystem m_psDisappearVfx;
	public GameObject m_gobjStatusVfx;
    public Behaviour[] m_arEnableOnDestroy;
	public float m_fDestroyStatusGobjDelay;
	public bool SendStopEffect;

	// Only works for root gameobject that is not destoryed when done
	void Start()
	{
		if (m_psAppearVfx != null)
			m_psAppearVfx.Play();
	}

	public void DestroyStatusVfx(bool _bPlayDisappearVfx)
	{
		StartCoroutine(StartDestroyVfxProcess(_bPlayDisappearVfx));
		// The broadcast goes out right away, not after the delay.
		if (SendStopEffect) {
			gameObject.BroadcastMessage ("StopEffect");
		}
	}

	public IEnumerator StartDestroyVfxProcess(bool _bPlayDisappearVfx)
	{
		if (_bPlayDisappearVfx)
		{
			if (m_psDisappearVfx != null)
				m_psDisappearVfx.Play();

		    if (m_arEnableOnDestroy.Length != 0)
		    {
                for(int i = 0; i < m_arEnableOnDestroy.Length; i++)
                {
                    m_arEnableOnDestroy[i].enabled = true;
                }

		    }

			if (m_gobjStatusVfx != null)
			{
				// Without a status object there is no wait and nothing is destroyed, and in this
				// branch the root object always stays.
				yield return new WaitForSeconds(m_fDestroyStatusGobjDelay);
				Destroy(m_gobjStatusVfx);
			}
		}
		else
		{
			// Without the disappear effect, the whole object goes at once, which also ends this
			// coroutine.
			Destroy(gameObject);
		}
	}
}
