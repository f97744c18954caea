/*
 * Cycles a RawImage through three side-by-side texture frames at ten per second, each instance
 * starting at a random offset.
 */
using UnityEngine;
using UnityEngine.UI;


public class BirdAnimation : MonoBehaviour 
{
	private float timer = 0;
	private RawImage image;

	void Start ()
	{
		image = GetComponent<RawImage>();

		timer = Random.Range (0.0f, 10.0f);
	}

	void Update () 
	{
		timer += Time.deltaTime;

		image.uvRect = new Rect((Mathf.Floor(timer * 10) % 3) * 0.3333f, 0, 0.3333f, 1);
	}
}
