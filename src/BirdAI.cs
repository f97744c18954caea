using UnityEngine;

/// <summary>
/// Steers a bird toward the player plus offset on the XZ plane by turning at most attraction
/// radians per second.
/// </summary>
public class BirdAI : UKMonoBehaviour
{
	public Vector2 position = new Vector2(0,0);// Position we want to fly toward
	public Transform player;
	public Vector2 offset = new Vector2(0,0);// Offset to end position 
	public float speed = 10;// Speed of the bird

	public float angle = -45; //-45 or 90 to match camera angle

	public float attraction = 1f; // lower for less wiggling

	public Vector2 startPosition = new Vector2(0, 0);
    
	private Vector2 birdPosition = new Vector2(0, 0);

	public bool leftOrientated = true; // start left of PC

	private float timer = 0;

	void Start()
	{
		birdPosition = startPosition;
	}

	void Update()
	{
		if (player)
		{
			timer +=  Time.deltaTime;

			// Position
			position = new Vector2(player.position.x + offset.x, player.position.z + offset.y);

			//Angle to destination
			targetAngle = Mathf.Atan2(position.x - birdPosition.x, position.y - birdPosition.y);

			// Calculate angle diff
			if (leftOrientated) {
				// Beyond a 135 degree difference the bird keeps turning the same way, so it loops
				// round instead of reversing.
				if (birdAngle > targetAngle || Mathf.Abs (birdAngle - targetAngle) > (Mathf.PI / 180.0) * 135.0)
					birdAngle -= attraction * Time.deltaTime;
				else
					birdAngle += attraction * Time.deltaTime;
			} else {
				if (birdAngle < targetAngle || Mathf.Abs (birdAngle - targetAngle) > (Mathf.PI / 180.0) * 135.0)
					birdAngle += attraction * Time.deltaTime;
				else
					birdAngle -= attraction * Time.deltaTime;
			}


			// Check too convert angle if out of bounds
			if (birdAngle > Mathf.PI)
			{
				// Wraps the heading back into -PI..PI; a single step suffices because one frame's
				// turn is small.
				birdAngle -= (Mathf.PI / 180.0f) * 360;
			}
			else if(birdAngle < -Mathf.PI)
			{
				birdAngle += (Mathf.PI / 180.0f) * 360;
			}
		
			// Fly to destination
			birdPosition += new Vector2 ((float)Mathf.Sin(birdAngle), (float)Mathf.Cos(birdAngle)) * speed * Time.deltaTime;
		
			// Apply position and rotation
			CachedTransform.position = new Vector3(birdPosition.x, 0, birdPosition.y);
			// Converts the heading to degrees with the sign flipped, then adds the camera-matching
			// angle.
			CachedTransform.rotation = Quaternion.Euler(90, 0, (birdAngle / Mathf.PI) * -180 + angle);
		}
	}

	private float targetAngle = 0;
	private float birdAngle = 0;
}
