/*
 * Destroys its GameObject after the parameter's Duration in seconds.
 */
using UnityEngine;

public class DeleteOnTimeout : MonoBehaviour
{
  public void SetParameter(VfxManager.EffectParameter param)
  {
    Destroy(this.gameObject, param.Duration);
  }
}
