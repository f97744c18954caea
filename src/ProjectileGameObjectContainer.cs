/*
 * Bundles a projectile's GameObject with its network controller and state.
 */
using UnityEngine;

public class ProjectileGameObjectContainer
{
	public GameObject GameObject;

	public NetworkControlledProjectile NetworkControlledProjectile;

	public ProjectileState ProjectileState;
}
