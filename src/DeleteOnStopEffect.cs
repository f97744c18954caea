/*
 * Destroys its GameObject at once when StopEffect is invoked on it.
 */
using UnityEngine;

public class DeleteOnStopEffect: MonoBehaviour
{
  void StopEffect()
  {
    Destroy(this.gameObject);
  }
}
