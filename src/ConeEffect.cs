/*
 * Places a cone renderer between two world points with an opening angle, and destroys the effect
 * after a timeout.
 */
using UnityEngine;
using System.Collections;

public class ConeEffect : MonoBehaviour
{
  private ConeRenderer coneRenderer;


  void Awake()
  {
    this.coneRenderer = this.gameObject.GetComponentInChildren<ConeRenderer>();
  }

  public void SetParameter(VfxManager.EffectParameter param)
  {
    SetParameterHelper(param.Pos0, param.Size0, param.Pos1, param.Size1, param.Duration);
  }


  public void SetParameterHelper(Vector3 pos0, float size0, Vector3 pos1, float size1, float fadeTimeout)
  {
    transform.position = pos0;
    // The transform was just moved to pos0, so the cone starts at the local origin, and ConeEnd
    // holds pos1's offset in local space.
    coneRenderer.ConeStart = transform.InverseTransformPoint(pos0);
    coneRenderer.ConeEnd = transform.InverseTransformPoint(pos1);
    coneRenderer.ConeAngleInDeg = size0;
    
    StopAllCoroutines();
    StartCoroutine(CoFadeOut(fadeTimeout));
  }

  IEnumerator CoFadeOut(float duration)
  {
    var end = Time.time + duration;
    while (Time.time < end)
    {
      yield return null;
    }
    Destroy(gameObject);
  }
}
