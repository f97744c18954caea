/*
 * Moves a projectile in a straight line from StartPosition to EndPosition at a constant speed,
 * arriving after AdjustedDuration; it is disabled when no game exists.
 */
using PrilaRia;
using UnityEngine;

[RequireComponent(typeof (ProjectileState))] public class NetworkControlledProjectile : MonoBehaviour
{
  private ProjectileState projectileState;
  private float velocity;

  private void Awake()
  {
    this.projectileState = this.GetComponent<ProjectileState>();
    if (Game.Instance != null)
      return;
    this.enabled = false;
  }

  private void Start()
  {
    // Non-positive durations become 0.1 so the division below cannot be by zero.
    if ((double) this.projectileState.AdjustedDuration <= 0.0)
      this.projectileState.AdjustedDuration = 0.1f;
    // 10 units covered in 0.5 s gives 20 units per second.
    this.velocity = (this.projectileState.EndPosition - this.projectileState.StartPosition).magnitude / this.projectileState.AdjustedDuration;
    this.transform.position = this.projectileState.StartPosition;
  }

  private void Update()
  {
    // MoveTowards stops at EndPosition without overshooting.
    this.transform.position = Vector3.MoveTowards(this.transform.position, this.projectileState.EndPosition, this.velocity * Time.deltaTime);
  }

  public void TriggerImpact()
  {
    this.gameObject.BroadcastMessage("OnImpact");
  }
}
