/*
 * Shakes this transform by ShakeMagnitude over ShakeDuration seconds whenever a shake_cam message
 * is broadcast; the listener is registered with this GameObject.
 */
using UnityEngine;

public class CamShaker : MonoBehaviour
{
  public float ShakeDuration = 1.0f;
  public Vector3 ShakeMagnitude = new Vector3(1.0f, 1.0f, 1.0f);

  void Start()
  {
    UKMessenger.AddListener("shake_cam", gameObject, () => { Shake(); });
  }

  void Shake()
  {
    Go.to(transform , ShakeDuration, new GoTweenConfig().shake(ShakeMagnitude) );
  }
}
