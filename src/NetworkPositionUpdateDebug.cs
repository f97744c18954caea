/*
 * Editor marker for one received network position, drawn only when selected: a small sphere at the
 * sample, a short line along the last movement direction, and a faint sphere where that direction
 * points after PredictionTime.
 */
using UnityEngine;

public class NetworkPositionUpdateDebug : MonoBehaviour
{
  public float VelocityScale = 0.02f;
  public float PredictionTime = 0.2f;
  public float LastMovementDirectionScale = 0.2f;
  public float Time;
  public Vector3 LastMovementDirection;
  public int ChangeCount;

  private void OnDrawGizmosSelected()
  {
    Gizmos.color = Color.magenta;
    Gizmos.DrawLine(this.transform.position, this.transform.position + this.LastMovementDirection * this.LastMovementDirectionScale);
    Gizmos.DrawSphere(this.transform.position, 0.05f);
    Color magenta = Color.magenta;
    magenta.a = 0.2f;
    Gizmos.color = magenta;
    Gizmos.DrawSphere(this.transform.position + this.LastMovementDirection * this.PredictionTime, 0.1f);
  }
}
