/*
 * Links this effect object to the entity given in the effect parameters.
 */
using UnityEngine;

public class CastVfx : MonoBehaviour
{
  public void SetParameter(VfxManager.EffectParameter param)
  {
    VfxHelper.LinkToEntity(this.gameObject, param, true, true, false);
  }
}
