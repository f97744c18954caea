/*
 * Runs in LateUpdate, after other scripts have moved things. It puts the bird camera at the main
 * camera's position aimed at focus, then places all three projectors directly above focus at
 * height strength, each looking down at it.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class BirdShadow : MonoBehaviour
{
    [FormerlySerializedAs("camera")]
	public Transform birdCamera;
	public Transform mainCamera;
	public Transform focus;
	public float strength = 75;
	public float size = 1;
	public Vector2 scrollSpeed = new Vector2(0.05f, -0.03f);
	public float paralaxX = 0.05f;
	public float paralaxY = 0.05f;
	public Projector groundProjector;
	public Projector characterProjector;
	public Projector propertyProjector;
	public float offsetX;
	public float offsetY;

	void LateUpdate () {
		// The whole frame is skipped when birdCamera or focus is unassigned or destroyed.
		if (birdCamera && focus) {
			birdCamera.transform.position = mainCamera.transform.position;
			birdCamera.transform.LookAt (focus);
			
			groundProjector.transform.position = new Vector3(focus.position.x, strength, focus.position.z);
			groundProjector.transform.LookAt(focus);
			
			characterProjector.transform.position= new Vector3(focus.position.x, strength, focus.position.z);
			characterProjector.transform.LookAt(focus);
			
			propertyProjector.transform.position = new Vector3(focus.position.x, strength, focus.position.z);
			propertyProjector.transform.LookAt(focus);
		}
	}
}
