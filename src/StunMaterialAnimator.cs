using UnityEngine;

public class StunMaterialAnimator : MonoBehaviour {
	public AnimationCurve m_acApplySandSkin;
	
	private bool m_bFadeIn = true;
	
	AttachedEffectVfxs m_aefCharakterMaterialRef;
	private float m_fTimer;
	private float m_fBulgeIntensity;
	
	// Use this for initialization
	void Start () 
	{
		// The timer starts one frame ahead, matching TrailController.
		m_fTimer = Time.deltaTime;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (m_aefCharakterMaterialRef != null)
		{
			if (m_bFadeIn == true)
			{
				m_fTimer += Time.deltaTime;
				m_fBulgeIntensity=m_acApplySandSkin.Evaluate(m_fTimer);
				m_aefCharakterMaterialRef.BulgeIntensity = m_fBulgeIntensity;

				// Fade-in ends only when the curve reaches 1; a curve that stays below 1 keeps
				// updating forever.
				if (m_fBulgeIntensity >= 1.0f)
				{
					m_bFadeIn = false;
					enabled = false;
				}
			}
			else
			{
				m_aefCharakterMaterialRef.BulgeIntensity = 0.0f;
				m_bFadeIn = true;
				m_fTimer = Time.deltaTime;
				enabled = false;
			}
		}
			
	}
	
	//Has to be called from parent object
	public void OnAttachedEffectVfxs(AttachedEffectVfxs _attachedVfx)
    {
		m_aefCharakterMaterialRef = _attachedVfx;		
	}
	
	//Has to be called from parent object
	public void OnDetachEffectVfxs(AttachedEffectVfxs _attachedVfx)
    {
		_attachedVfx.BulgeIntensity = 0.0f;
	}
}
