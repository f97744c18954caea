/*
 * Every Timeout seconds adds Force scaled per axis by a random unit-sphere point, so each
 * component stays within plus or minus Force.
 */
using System.Collections;
using UnityEngine;

public class RandomForce : MonoBehaviour
{
	public float Timeout;
	public Vector3 Force;

	IEnumerator Start() 
	{
		Rigidbody r = GetComponent<Rigidbody>();
		while (true)
		{
			yield return new WaitForSeconds(Timeout);
			r.AddForce(Vector3.Scale(Force, UnityEngine.Random.onUnitSphere));		
		}
	}
}
