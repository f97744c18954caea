/*
 * Spins the object about its local up axis each frame.
 */
using UnityEngine;

public class BetterRotationScript : MonoBehaviour {

	public float degreesPerSecond = 120.0f;

	void Start ()
	{

	}

	void Update ()
	{
		transform.Rotate (Vector3.up, degreesPerSecond * Time.deltaTime);
	}
}
