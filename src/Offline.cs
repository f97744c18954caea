/*
 * Quits the application on the first key or left mouse press.
 */
using UnityEngine;

public class Offline : MonoBehaviour {


	void Update ()
	{
		if (Input.anyKeyDown || Input.GetMouseButtonDown(0))
		{
			Application.Quit();
		}
	}
}
