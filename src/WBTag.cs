/*
 * Stores one tag string on a GameObject; it has no behaviour.
 */
using UnityEngine;

public class WBTag : MonoBehaviour {
	
    public string Tag;

}
