/*
 * Moves a projectile toward its target each frame, then sends an impact message, spawns an
 * optional explosion and schedules its own removal. EffectTestSpawner adds this component and
 * fills its fields before its first frame.
 */
using UnityEngine;
using System.Collections;

public class EffectTestProjectile : MonoBehaviour {

	public float Speed;
	public Transform Target;
	public float DieTimeoutProjectile;
	public GameObject PrefabExplosion;
	public float DieTimeoutExplosion;

	void Awake() {
		var ncp = gameObject.GetComponent<NetworkControlledProjectile>();
		// Any NetworkControlledProjectile is removed in Awake, so only the coroutine below moves
		// this object.
		if (ncp != null) Destroy(ncp);
	}

	IEnumerator Start () {
		// The loop ends within 0.1 units of the target; a Speed of zero leaves it waiting here
		// every frame.
		while (Vector3.Distance (transform.position, Target.position) > 0.1f) {
			var newPos = transform.position;
			newPos = Vector3.MoveTowards (newPos, Target.position, Time.deltaTime * Speed);
			transform.position = newPos;
			yield return null;
		}
		transform.position = Target.position;
		// OnImpact reaches every component on this object and its children, such as
		// StopParticlesOnImpact.
		gameObject.BroadcastMessage ("OnImpact");
		if (PrefabExplosion != null) {
			var explosion = GameObject.Instantiate (PrefabExplosion, transform.position, Quaternion.identity) as GameObject;
			Destroy (explosion, DieTimeoutExplosion);
		}
		Destroy (gameObject, DieTimeoutProjectile);
	}
}
