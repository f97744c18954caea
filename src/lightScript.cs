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
			// At 60 fps each frame removes 49 * 0.0001 / 0.0167, about 0.29.
			gameObject.GetComponent<Light>().intensity -= (float) 1.0f / Time.deltaTime * Sqr * (float) 0.0001f;
			if (gameObject.GetComponent<Light>().intensity <= 0.0f)
			{
				Destroy(gameObject);
			}
		}
	}
}
