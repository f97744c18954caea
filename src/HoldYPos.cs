using UnityEngine;

// Script that hold one fixed y pos for any object
public class HoldYPos : MonoBehaviour 
{

    /// <summary>
    /// Every frame the x and z of this transform are kept and only y is pinned to m_fYPos.
    /// </summary>
    public Transform m_Transform;
    public float m_fYPos;

    private Vector3 m_v3CurPos;

    // Update is called once per frame
    void Update ()
    {
        m_v3CurPos = m_Transform.position;
        m_Transform.position = new Vector3(m_v3CurPos.x, m_fYPos, m_v3CurPos.z);
    }
}
