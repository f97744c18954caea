/*
 * Stores a trigger's name, type string and integer parameter; no behaviour.
 */
using UnityEngine;

public class WBTrigger : MonoBehaviour {

    public string Name;

	public string Type;
	public int Parameter;

}
