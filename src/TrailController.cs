/*
 * Drives a trail material's visibility and dissolve from two curves over the time since start. The
 * object is destroyed once the dissolve value reaches zero or below.
 */
using UnityEngine;

public class TrailController : MonoBehaviour 
{

    public Renderer m_renTrail;
    private Material m_matTrail;
    public AnimationCurve m_acVisibility;
    public AnimationCurve m_acDissolve;
    private float m_fTimer;

    void Start()
    {
        m_matTrail = m_renTrail.material;
        // The timer starts at one frame's delta, so the curves are first read slightly after 0.
        m_fTimer = Time.deltaTime;
    }

    void Update()
    {
        m_fTimer += Time.deltaTime;

        float fVisibility = m_acVisibility.Evaluate(m_fTimer);
        float fDissolve = m_acDissolve.Evaluate(m_fTimer);

        m_matTrail.SetFloat("_VisibilityLevel", fVisibility);
        m_matTrail.SetFloat("_Dissolve", fDissolve);

        // A dissolve curve at or below 0 at its start removes the object on its first Update.
        if (fDissolve <= 0)
        {
            Destroy(gameObject);
        }
    }
}
