using UnityEngine;

public class TurnAroundAxis : MonoBehaviour 
{
	public bool m_bRandomRotationAtStart;
	public float m_fSpeed = 100;
	public Vector3 m_v3Axis = Vector3.up;

	private Transform m_transThis;

	// Use this for initialization
	void Start () 
	{
		m_transThis = transform;
		
		if (m_bRandomRotationAtStart == true)
		{
			// A random starting angle keeps several instances from spinning in step.
			m_transThis.Rotate(m_v3Axis, Random.value * 360f, Space.Self);
		}
	}
		
	// Update is called once per frame
	void Update ()
	{
		// m_fSpeed is in degrees per second around the local axis.
		m_transThis.Rotate(m_v3Axis, m_fSpeed * Time.deltaTime, Space.Self);
	}
}
