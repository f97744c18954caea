/*
 * Component whose Start and Update are empty; it holds no data.
 */
using UnityEngine;

public class WBSpawnAsCompleteInstance : MonoBehaviour {
	
	void Start () {
	
	}
	
	void Update () {
	
	}

}
