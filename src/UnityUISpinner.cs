/*
 * Turns Spinner about Z in steps of Angles degrees; with Angles 30, a rotation of -45 shows as
 * -60.
 */
using UnityEngine;

public class UnityUISpinner : MonoBehaviour
{
	public GameObject Spinner;

	private float rotation = 0;

    public float Speed = 100;
    public float Angles = 1.0f;

    // Update is called once per frame
    void Update()
    {
		rotation -= Time.deltaTime * this.Speed;
		Spinner.transform.eulerAngles = new Vector3(0, 0, Mathf.Floor(rotation / Angles) * Angles);
	}
}
