/*
 * Destroys its GameObject Timeout seconds after OnImpact is called.
 */
using UnityEngine;


public class DeleteOnImpact : MonoBehaviour
{
  public float Timeout;

  public void OnImpact()
  {
    Destroy(this.gameObject, Timeout);
  }
}
