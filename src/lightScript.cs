using UnityEngine;

public class lightScript : MonoBehaviour {

	private bool Impact;
	public float Sqr;
	void Start()
	{
		Impact = true;
		gameObject.GetComponent<Light>().intensity = 7.0f;
		// Squared intensity with its sign kept, so an intensity of 7 gives 49.
		Sqr = gameObject.GetComponent<Light>().intensity * gameObject.GetComponent<Light>().intensity * ((gameObject.GetComponent<Light>().intensity < 0.0f) ? -1.0f : 1.0f); 
	}
	
	// Update is called once per frame
	void Update()
	{
		if (Impact)
		{
			// Removes 49 * 0.0001 * 3600, about 17.6, per second; at 60 fps that is about 0.29 each frame.
			gameObject.GetComponent<Light>().intensity -= Time.deltaTime * Sqr * 0.0001f * 3600.0f;
			if (gameObject.GetComponent<Light>().intensity <= 0.0f)
			{
				Destroy(gameObject);
			}
		}
	}
}
