/*
 * Detaches the given transform from its parent at start, and the transform keeps its world
 * position.
 */
using UnityEngine;

public class UnparentOnStart : MonoBehaviour {
	public Transform m_transToUnparent;

	void Start () {
		m_transToUnparent.parent = null;
	}

}
