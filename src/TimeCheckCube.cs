using UnityEngine;

public class TimeCheckCube : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

		// Moves two units per second along x, overwriting position every frame.
		transform.position = new Vector3( Time.time * 2, 0, 0);
	}
}
