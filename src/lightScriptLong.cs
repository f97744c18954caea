using UnityEngine;

public class lightScriptLong : MonoBehaviour
{
	private bool Impact;
	public float Sqr;
	void Start()
	{
		Impact = true;
		gameObject.GetComponent<Light>().intensity = 5.0f;
		// Squared intensity with its sign kept, so an intensity of 5 gives 25.
		Sqr = gameObject.GetComponent<Light>().intensity * gameObject.GetComponent<Light>().intensity * ((gameObject.GetComponent<Light>().intensity < 0.0f) ? -1.0f : 1.0f); 
	}
	
	// Update is called once per frame
	void Update()
	{
		if (Impact)
		{
			// Removes 25 * 0.00005 * 3600 = 4.5 per second, about 0.075 per frame at 60 fps.
			gameObject.GetComponent<Light>().intensity -= Time.deltaTime * Sqr * 0.00005f * 3600.0f;
			if (gameObject.GetComponent<Light>().intensity <= 0.0f)
			{
				Destroy(gameObject);
			}
		}
	}
}
