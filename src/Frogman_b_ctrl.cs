/*
 * Drives a character's animator and CharacterController from keyboard and mouse input. Keys 1 and
 * 2 set a battle flag that picks the walk or run value of "moving" and its speed multiplier. Other
 * keys and the mouse buttons set one-off action codes. The vertical axis moves the character along
 * its facing direction, and the horizontal axis turns it.
 */
using UnityEngine;

public class Frogman_b_ctrl : MonoBehaviour {
	public float speed = 6.0F;
	public float runSpeed = 1.7F;
	public float turnSpeed = 60.0F;
	public float gravity = 20.0F;
	private Vector3 moveDirection = Vector3.zero;

	Animator anim;
	CharacterController controller;
	bool battle_state;
	void Start(){
		anim = GetComponent<Animator> ();
		controller = GetComponent<CharacterController> ();
	}

void Update() {

		if (Input.GetKey ("2")) {
		
			anim.SetInteger ("battle", 1);
			battle_state = true;
		}
		if (Input.GetKey ("1")) {

			anim.SetInteger ("battle", 0);
			battle_state = false;
		}

		// Each frame "moving" is set to 1 or 2 when the up key is held and to 0 otherwise, before
		// the action checks below, so an action code set later in a frame is overwritten on the
		// next frame.
		if (Input.GetKey ("up")) {


			if(!battle_state)
			{
				anim.SetInteger ("moving", 1);
				runSpeed = 1f;
			}
		else{
				anim.SetInteger ("moving", 2);
				runSpeed = 2.6f;
			}}
		else

			anim.SetInteger("moving", 0); 

		if (Input.GetKeyDown ("p")) {
		
			anim.SetInteger("moving", 8);

}

		if (Input.GetKeyUp ("p")) {

			anim.SetInteger("moving", 9);
		}
			
		if (Input.GetMouseButtonDown (0)) {
		
			anim.SetInteger("moving", 3);
}
		if (Input.GetMouseButtonDown (1)) {

			anim.SetInteger("moving", 4);
		}
		if (Input.GetMouseButtonDown (2)) {
			
			anim.SetInteger("moving", 5);
		}
		if (Input.GetKeyDown ("l")) {
			
			anim.SetInteger("moving", 6);
		}
		if (Input.GetKeyDown ("space")) {

			anim.SetInteger("moving", 7);
		}
		if (Input.GetKeyDown ("o")) {

			anim.SetInteger("moving", 12);
		}
		if (Input.GetKeyDown ("i")) {

			anim.SetInteger("moving", 13);
		}
		if (Input.GetKeyDown ("u")) {

			// Random.Range with ints excludes the upper bound, so this picks 10 or 11 with equal
			// chance.
			if (Random.Range(0, 2) == 0) {
				anim.SetInteger("moving", 10);
			}else{ 
				
				anim.SetInteger("moving", 11);
			}
		}


		// The direction is only recomputed while grounded, so in the air the last horizontal
		// velocity carries on while gravity builds up.
		if (controller.isGrounded) {
			
			moveDirection = transform.forward * Input.GetAxis("Vertical") * speed * runSpeed;
		}
			float turn = Input.GetAxis("Horizontal");
			transform.Rotate(0f, turn * turnSpeed * Time.deltaTime, 0f);
				controller.Move(moveDirection * Time.deltaTime);
			
					// Gravity is applied after the move, so it acts on the next frame; with 20 at
					// 60 fps the y speed falls by about 0.33 each frame.
					moveDirection.y -= gravity * Time.deltaTime;
}






}
