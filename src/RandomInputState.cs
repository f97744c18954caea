/*
 * Feeds InputState with wandering movement. A coroutine that never ends idles, picks a random
 * point near Center with Y set to 0, steers toward it, then repeats.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof (InputState))] public class RandomInputState : MonoBehaviour
{
  private InputState inputState;
  private Vector3 target;
  public Vector3 Center;
  public float Radius;
  public float IdleTime;

  private void Awake()
  {
    this.inputState = this.GetComponent<InputState>();
  }

  private IEnumerator Start()
  {
    while (true)
    {
      this.inputState.Movement = Vector3.zero;
      // Waits a random time between zero and IdleTime.
      yield return (object) new WaitForSeconds(Random.value * this.IdleTime);
      this.target = this.Center + Random.insideUnitSphere * this.Radius;
      this.target = this.target.SetY(0.0f);
      // ViewAt and Movement are refreshed every frame until the body is within 0.1 units of the
      // target.
      while (Vector3.Distance(this.transform.position, this.target) > 0.1f)
      {
        this.inputState.ViewAt = this.target;
        this.inputState.Movement = (this.target - this.transform.position).normalized;
        yield return (object) null;
      }
    }
  }

  private void OnDrawGizmosSelected()
  {
    Gizmos.color = Color.white;
    Gizmos.DrawLine(this.transform.position, this.target);
    Gizmos.DrawSphere(this.target, 0.5f);
  }
}
