/*
 * Repeatedly casts test projectiles at a target. Each cast plays an optional cast effect, waits
 * CastDelay, then spawns the projectile. The projectile gets an EffectTestProjectile that carries
 * the speed, target and explosion settings. The loop then waits Timeout before the next cast.
 * While paused, or while a required reference is missing, it checks again once per frame.
 */
using UnityEngine;
using System.Collections;

public class EffectTestSpawner : MonoBehaviour {

	public GameObject PrefabProjectile;
	public GameObject PrefabExplosion;
	public GameObject PrefabSpawn;
	public Transform ProjectileSpawn;
	public float CastDelay;
	public float Timeout;
	public float Speed;
	public Transform Target;
	public float DieTimeoutProjectile = 5f;
	public float DieTimeoutExplosion = 5f;
	public float DieTimeoutSpawn = 5f;
	public bool Paused;

	IEnumerator Start () {
		while(true) {
			if (Paused || PrefabProjectile == null || Target == null || ProjectileSpawn == null) {
				yield return null;
				continue;
			}
			// The direction is taken once per cast, so the projectile's facing does not follow a
			// moving target, though EffectTestProjectile still moves toward the live Target.
			var targetPos = Target.position;
			var forward = targetPos - transform.position;
			if (PrefabSpawn != null) {
				var spawn = GameObject.Instantiate(PrefabSpawn, transform.position, Quaternion.LookRotation(forward)) as GameObject;
				Destroy(spawn, DieTimeoutSpawn);
			}
			yield return new WaitForSeconds(CastDelay);
			// The projectile is still created after the delay even if Paused was set during it.
			var projectile = GameObject.Instantiate(PrefabProjectile, ProjectileSpawn.position, Quaternion.LookRotation(forward)) as GameObject;
			var traveller = projectile.AddComponent<EffectTestProjectile>();
			traveller.DieTimeoutProjectile = DieTimeoutProjectile;
			traveller.Target = Target;
			traveller.Speed = Speed;
			traveller.PrefabExplosion = PrefabExplosion;
			traveller.DieTimeoutExplosion = DieTimeoutExplosion;
			yield return new WaitForSeconds(Timeout);
		}
	}

}
