using UnityEngine;

public class SandpileDissolver : MonoBehaviour 
{
    public bool m_bForward = true;
    public float m_fDuration;

    public Renderer m_Renderer;
    private Material m_Material;

    public AnimationCurve m_acDissolve;
    public AnimationCurve m_acDistort;

    private Vector4 m_v4Settings;
    private float m_fTimer;
    private float m_fDurTime;

    void Awake()
    {
        m_Material = m_Renderer.material;
    }

	// Use this for initialization
	void Start () 
    {
        if (m_bForward)
        {
            m_fTimer = 0;
        }
        else
        {
            // When playing backward the timer starts just below the full duration so the first
            // frame is still inside the curve range.
            m_fTimer = 0.99f * m_fDuration;
        }
        m_v4Settings = m_Material.GetVector("_Settings");
	}	
	// Update is called once per frame
	void Update () 
    {
	    if (m_bForward)
        {
            m_fTimer += Time.deltaTime;
        }
        else
        {
            m_fTimer -= Time.deltaTime;
        }

        // Normalised progress; m_fDuration must be nonzero.
        m_fDurTime = m_fTimer/m_fDuration;

        m_v4Settings.y = m_fDurTime;
        m_v4Settings.x = m_acDissolve.Evaluate(m_fDurTime);
        // The dissolve curve value is mapped into the range 5 to 255.
        m_v4Settings.x = 5 + (m_v4Settings.x*250.0f);
        m_v4Settings.w = m_acDistort.Evaluate(m_fDurTime);
        m_Material.SetVector("_Settings", m_v4Settings);


        // Stops once progress leaves 0 to 1 and flips the direction, so enabling it again plays
        // the reverse.
        if (m_fDurTime >= 1 || m_fDurTime < 0)
        {
           m_bForward = !m_bForward;
            enabled = false;
        }
	}
}
