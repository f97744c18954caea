/*
 * Drives a named float on the renderer's material from an animation curve over m_fDuration
 * seconds. When done, it disables itself and can also destroy its GameObject.
 */
using UnityEngine;

public class AnimateShaderFloat : MonoBehaviour {

    public Renderer m_Renderer;
    Material m_Material;
    public string m_strFloatName;
    public float m_fDuration;
    float m_fDurTime;
    public bool m_bDestroyAfter;

    public AnimationCurve m_AnimationCurve;

    float m_fTimer;
	void Start () 
    {
        m_Material = m_Renderer.material;

        m_fTimer = Time.deltaTime; //Start Global Timer
    }
	
	void Update () 
    {
        m_fTimer += Time.deltaTime;

        // Normalized progress, used as the curve's sample point: with m_fDuration 2 and 1 s
        // elapsed this is 0.5.
        m_fDurTime = m_fTimer / m_fDuration;

        float fValue = m_AnimationCurve.Evaluate(m_fDurTime);


        m_Material.SetFloat(m_strFloatName, fValue);

        // stop
        if (m_fDurTime >= 1.0f)
        {
            this.enabled = false;
            if(m_bDestroyAfter == true) {
                Destroy(this.gameObject);
            }
        }
	}
}
